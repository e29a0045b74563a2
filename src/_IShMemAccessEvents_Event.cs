using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    /// <summary>
    /// The managed face of the source interface _IShMemAccessEvents; ComEventInterface names the
    /// provider that the runtime creates to serve these events.
    /// </summary>
    [ComEventInterface(typeof(_IShMemAccessEvents), typeof(_IShMemAccessEvents_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _IShMemAccessEvents_Event
    {
        event _IShMemAccessEvents_OnEventEventHandler OnEvent;

        event _IShMemAccessEvents_OnErrorEventHandler OnError;

        event _IShMemAccessEvents_OnStateChangeEventHandler OnStateChange;

        event _IShMemAccessEvents_OnTextMessageEventHandler OnTextMessage;

        event _IShMemAccessEvents_OnBinaryMessageEventHandler OnBinaryMessage;
    }
}
