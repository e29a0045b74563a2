/*
 * Wraps the shared-memory COM object so managed code can create it with new and call it directly.
 * Its methods repeat the IShMemAccess members with matching DispIds and are extern, so the runtime
 * routes each call to the object. Its five events expose the callbacks of _IShMemAccessEvents as
 * delegate-typed .NET events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vnaACCLShmem
{
    /// <summary>
    /// The Guid is the class ID the runtime passes to COM activation when new ShMemAccessClass()
    /// runs. ClassInterfaceType.None leaves only the listed interfaces, and ComSourceInterfaces
    /// names the outgoing event interface as a double-null-terminated list with one entry.
    /// </summary>
    [ComImport, Guid("36E2DA26-89C8-48C8-B62A-77EE28FCF30C"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComSourceInterfaces("vnaACCLShmem._IShMemAccessEvents\0\0")]
    public class ShMemAccessClass : IShMemAccess, ShMemAccess, _IShMemAccessEvents_Event
    {
        /// <summary>
        /// Members are extern virtual, so they satisfy the interface members with no managed body.
        /// Each DispId must stay equal to the one in IShMemAccess.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
        public extern virtual void OpenDrain([In, MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
        public extern virtual void CreateSource([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] int MemorySize);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
        public extern virtual bool IsInitialized();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(4)]
        public extern virtual bool IsSource();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
        public extern virtual bool IsDrain();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)]
        public extern virtual void Close();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7)]
        public extern virtual int GetQueueCount();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(8)]
        public extern virtual int GetShMemCapacity();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(9)]
        public extern virtual int GetShMemAvailable();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(10)]
        public extern virtual bool IsSourceActive();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(11)]
        public extern virtual bool IsDrainActive();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12)]
        public extern virtual void SendText(int channel, [MarshalAs(UnmanagedType.BStr)] string txt);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(13)]
        public extern virtual void SetHeartbeatEnable([In] bool Val);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)]
        public extern virtual bool GetHeartbeatEnable();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(15)]
        public extern virtual void SendBinary(int channel, byte[] data);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)]
        public extern virtual void TPrint(int eid);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(17)]
        public extern virtual void TPrintL(int eid, int v);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(18)]
        public extern virtual void TPrintS(int eid, [MarshalAs(UnmanagedType.BStr)] string s);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(19)]
        public extern virtual void TPrintLS(int eid, int v, [MarshalAs(UnmanagedType.BStr)] string s);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(20)]
        public extern virtual void EnableTPrint(bool v);

        /// <summary>
        /// Same ref-argument convention as in IShMemAccess: read the bool after the call returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(21)]
        public extern virtual void IsTPrintEnabled(ref bool v);

        /// <summary>
        /// The events of _IShMemAccessEvents_Event, served by the provider its ComEventInterface
        /// names.
        /// </summary>
        public extern virtual event _IShMemAccessEvents_OnEventEventHandler OnEvent;

        /// <summary>
        /// The handler type matches what the sink helper invokes for the DispId 2 callback, which
        /// also carries extra text.
        /// </summary>
        public extern virtual event _IShMemAccessEvents_OnErrorEventHandler OnError;

        /// <summary>
        /// Raised for the DispId 3 callback with a single notification number.
        /// </summary>
        public extern virtual event _IShMemAccessEvents_OnStateChangeEventHandler OnStateChange;

        /// <summary>
        /// Handlers receive the channel number and the text as a managed string converted from a
        /// BSTR.
        /// </summary>
        public extern virtual event _IShMemAccessEvents_OnTextMessageEventHandler OnTextMessage;

        /// <summary>
        /// The data argument arrives as an object converted from a VARIANT, so handlers must check
        /// its runtime type before using it.
        /// </summary>
        public extern virtual event _IShMemAccessEvents_OnBinaryMessageEventHandler OnBinaryMessage;
    }
}
