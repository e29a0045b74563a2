/*
 * Handler type for general event callbacks carrying an ID and two hints.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ComVisible(false)]
    public delegate void _IShMemAccessEvents_OnEventEventHandler(uint eventID, uint hint1, uint hint2);
}
