/*
 * Defines the dispatch-only callback interface the shared-memory object invokes on each advised
 * sink. _IShMemAccessEvents_SinkHelper implements it, and its Guid is the IID that Init passes to
 * FindConnectionPoint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("E9FC4831-F8DA-4718-B6D7-E4F3F2EDF147"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IShMemAccessEvents
    {
        /// <summary>
        /// Calls arrive by DispId through IDispatch, so the numbers, not the names, must match what
        /// the object fires.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
        void OnEvent(uint eventID, uint hint1, uint hint2);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
        void OnError(uint eventID, uint hint1, uint hint2, [MarshalAs(UnmanagedType.BStr)] string addtl_text);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
        void OnStateChange(uint notificationID);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(4)]
        void OnTextMessage(int channel, [MarshalAs(UnmanagedType.BStr)] string data);

        /// <summary>
        /// MarshalAs Struct makes the payload a VARIANT, converted to whatever managed object fits
        /// its contents.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
        void OnBinaryMessage(int channel, [In, MarshalAs(UnmanagedType.Struct)] object data);
    }
}
