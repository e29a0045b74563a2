using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    /// <summary>
    /// Each instance is registered with the connection point as one event sink and carries exactly
    /// one handler, so the native component sees one advise per managed subscription.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IShMemAccessEvents_SinkHelper : _IShMemAccessEvents
    {
        
        /// <summary>
        /// At most one of these delegate fields is set per instance; the rest stay null and their
        /// callbacks do nothing.
        /// </summary>
        public _IShMemAccessEvents_OnEventEventHandler m_OnEventDelegate;
        
        public _IShMemAccessEvents_OnErrorEventHandler m_OnErrorDelegate;
        
        public _IShMemAccessEvents_OnStateChangeEventHandler m_OnStateChangeDelegate;
        
        public _IShMemAccessEvents_OnTextMessageEventHandler m_OnTextMessageDelegate;
        
        public _IShMemAccessEvents_OnBinaryMessageEventHandler m_OnBinaryMessageDelegate;
        
        /// <summary>
        /// Cookie returned by Advise, needed later to Unadvise this exact sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// A callback with no delegate set for it returns silently, because every sink receives all
        /// five event kinds.
        /// </summary>
        public void OnEvent(uint a, uint b, uint c)
        {
            if (m_OnEventDelegate != null)
            {
                m_OnEventDelegate(a, b, c);
                return;
            }
        }

        public void OnError(uint a, uint b, uint c, string d)
        {
            if (m_OnErrorDelegate != null)
            {
                m_OnErrorDelegate(a, b, c, d);
                return;
            }
        }

        public void OnStateChange(uint a)
        {
            if (m_OnStateChangeDelegate != null)
            {
                m_OnStateChangeDelegate(a);
                return;
            }
        }

        public void OnTextMessage(int a, string b)
        {
            if (m_OnTextMessageDelegate != null)
            {
                m_OnTextMessageDelegate(a, b);
                return;
            }
        }

        public void OnBinaryMessage(int a, object b)
        {
            if (m_OnBinaryMessageDelegate != null)
            {
                m_OnBinaryMessageDelegate(a, b);
                return;
            }
        }

        /// <summary>
        /// Internal so only the event provider creates sinks, filling in the cookie and one
        /// delegate after Advise succeeds.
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
