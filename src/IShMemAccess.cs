/*
 * Declares the COM interface that managed code uses to call the shared-memory object. None of its
 * members has a managed body, so the runtime's interop layer forwards each call, marshals the
 * arguments and turns a failing HRESULT into an exception. Callers reach it by creating
 * ShMemAccessClass, which declares the same members with the same DispIds.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    /// <summary>
    /// The Guid is the interface ID the runtime queries for when a COM object is cast to this type.
    /// FDual means callers can bind through the vtable, whose slot order follows the member order
    /// here, or through IDispatch by DispId, so reordering or renumbering members breaks binding.
    /// </summary>
    [ComImport, Guid("1E820AEB-A4BB-4D29-A93D-6847D854C511"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IShMemAccess
    {
        /// <summary>
        /// Name crosses as a BSTR; a null string becomes a null BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
        void OpenDrain([In, MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
        void CreateSource([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] int MemorySize);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
        bool IsInitialized();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(4)]
        bool IsSource();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
        bool IsDrain();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)]
        void Close();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7)]
        int GetQueueCount();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(8)]
        int GetShMemCapacity();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(9)]
        int GetShMemAvailable();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(10)]
        bool IsSourceActive();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(11)]
        bool IsDrainActive();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12)]
        void SendText(int channel, [MarshalAs(UnmanagedType.BStr)] string txt);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(13)]
        void SetHeartbeatEnable([In] bool Val);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)]
        bool GetHeartbeatEnable();

        /// <summary>
        /// The byte array has no MarshalAs, so it uses the default array marshalling for COM
        /// interface methods, a SAFEARRAY of bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(15)]
        void SendBinary(int channel, byte[] data);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)]
        void TPrint(int eid);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(17)]
        void TPrintL(int eid, int v);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(18)]
        void TPrintS(int eid, [MarshalAs(UnmanagedType.BStr)] string s);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(19)]
        void TPrintLS(int eid, int v, [MarshalAs(UnmanagedType.BStr)] string s);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(20)]
        void EnableTPrint(bool v);

        /// <summary>
        /// Unlike the other queries, the answer comes back through the ref argument rather than a
        /// return value, so the caller passes a variable and reads it after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(21)]
        void IsTPrintEnabled(ref bool v);
    }
}
