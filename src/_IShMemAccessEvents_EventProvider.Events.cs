/*
 * Maps each of the five events of the event interface onto the provider's matching add and remove
 * methods, and tears down the provider's connection: every sink helper still listed is unadvised
 * by its cookie, and the connection point is released and forgotten.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace vnaACCLShmem
{
    internal sealed partial class _IShMemAccessEvents_EventProvider
    {
        event _IShMemAccessEvents_OnEventEventHandler _IShMemAccessEvents_Event.OnEvent { add { this.add_OnEvent(value); } remove { this.remove_OnEvent(value); } }

        event _IShMemAccessEvents_OnErrorEventHandler _IShMemAccessEvents_Event.OnError { add { this.add_OnError(value); } remove { this.remove_OnError(value); } }

        event _IShMemAccessEvents_OnStateChangeEventHandler _IShMemAccessEvents_Event.OnStateChange { add { this.add_OnStateChange(value); } remove { this.remove_OnStateChange(value); } }

        event _IShMemAccessEvents_OnTextMessageEventHandler _IShMemAccessEvents_Event.OnTextMessage { add { this.add_OnTextMessage(value); } remove { this.remove_OnTextMessage(value); } }

        event _IShMemAccessEvents_OnBinaryMessageEventHandler _IShMemAccessEvents_Event.OnBinaryMessage { add { this.add_OnBinaryMessage(value); } remove { this.remove_OnBinaryMessage(value); } }

        /// <summary>
        /// Unadvises every sink still in the list and releases the connection point, when there is
        /// one; the next add then runs Init again.
        /// </summary>
        public void Finalize()
        {
            // The provider's own monitor is held across the whole teardown, so that the sink list
            // and the connection point are dropped together.
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    // Each helper's cookie, handed out when it was advised, identifies it to
                    // Unadvise.
                    foreach (_IShMemAccessEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    // With both fields null, a second call skips the block because
                    // m_ConnectionPoint is null.
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
