/*
 * Handler type for error callbacks: an event ID, two hint values and extra BSTR text.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ComVisible(false)]
    public delegate void _IShMemAccessEvents_OnErrorEventHandler(uint eventID, uint hint1, uint hint2, [MarshalAs(UnmanagedType.BStr)] string addtl_text);
}
