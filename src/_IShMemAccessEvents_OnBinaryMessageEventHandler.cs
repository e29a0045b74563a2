/*
 * Handler type for binary messages: a channel number plus a VARIANT-marshalled payload object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ComVisible(false)]
    public delegate void _IShMemAccessEvents_OnBinaryMessageEventHandler(int channel, [In, MarshalAs(UnmanagedType.Struct)] object data);
}
