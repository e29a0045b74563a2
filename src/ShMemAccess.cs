using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    /// <summary>
    /// Coclass interface: callers write <c>new ShMemAccess()</c> and the runtime creates
    /// ShMemAccessClass. Same IID as IShMemAccess, and no members of its own.
    /// </summary>
    [ComImport, Guid("1E820AEB-A4BB-4D29-A93D-6847D854C511"), CoClass(typeof(ShMemAccessClass))]
    public interface ShMemAccess : IShMemAccess, _IShMemAccessEvents_Event
    {
    }
}
