/*
 * Handler type for text messages: a channel number and a BSTR-marshalled string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ComVisible(false)]
    public delegate void _IShMemAccessEvents_OnTextMessageEventHandler(int channel, [MarshalAs(UnmanagedType.BStr)] string data);
}
