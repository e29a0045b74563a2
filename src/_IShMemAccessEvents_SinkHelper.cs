/*
 * Receives callbacks from the shared-memory object as an _IShMemAccessEvents sink and forwards
 * each one to a stored delegate. The event provider creates one sink per handler, fills one
 * delegate field and advises it. The object therefore calls all five methods on every sink, but
 * only the method with the filled field does anything.
 */
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IShMemAccessEvents_SinkHelper : _IShMemAccessEvents
    {
        
        public _IShMemAccessEvents_OnEventEventHandler m_OnEventDelegate;
        
        public _IShMemAccessEvents_OnErrorEventHandler m_OnErrorDelegate;
        
        public _IShMemAccessEvents_OnStateChangeEventHandler m_OnStateChangeDelegate;
        
        public _IShMemAccessEvents_OnTextMessageEventHandler m_OnTextMessageDelegate;
        
        public _IShMemAccessEvents_OnBinaryMessageEventHandler m_OnBinaryMessageDelegate;
        
        /// <summary>
        /// Holds the cookie from Advise, written directly by the provider and passed back to
        /// Unadvise on removal.
        /// </summary>
        public int m_dwCookie;

        public void OnEvent(uint eventID, uint hint1, uint hint2)
        {
            // A null delegate makes the callback a no-op, which is the normal case for the four
            // events this sink was not created for.
            if (m_OnEventDelegate != null)
            {
                m_OnEventDelegate(eventID, hint1, hint2);
                return;
            }
        }

        public void OnError(uint eventID, uint hint1, uint hint2, string addtl_text)
        {
            if (m_OnErrorDelegate != null)
            {
                m_OnErrorDelegate(eventID, hint1, hint2, addtl_text);
                return;
            }
        }

        public void OnStateChange(uint notificationID)
        {
            if (m_OnStateChangeDelegate != null)
            {
                m_OnStateChangeDelegate(notificationID);
                return;
            }
        }

        public void OnTextMessage(int channel, string data)
        {
            if (m_OnTextMessageDelegate != null)
            {
                m_OnTextMessageDelegate(channel, data);
                return;
            }
        }

        public void OnBinaryMessage(int channel, object data)
        {
            // data is passed on as the object the runtime built from the VARIANT, without being
            // inspected.
            if (m_OnBinaryMessageDelegate != null)
            {
                m_OnBinaryMessageDelegate(channel, data);
                return;
            }
        }

        /// <summary>
        /// The constructor is internal, so only code in this assembly, such as the event provider,
        /// can create sinks.
        /// </summary>
        internal _IShMemAccessEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnEventDelegate = null;
            m_OnErrorDelegate = null;
            m_OnStateChangeDelegate = null;
            m_OnTextMessageDelegate = null;
            m_OnBinaryMessageDelegate = null;
        }
    }
}
