/*
 * Handler type for state-change callbacks carrying a single notification ID.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ComVisible(false)]
    public delegate void _IShMemAccessEvents_OnStateChangeEventHandler(uint notificationID);
}
