// Stand-in for the native component's connection point for _IShMemAccessEvents. It is a COM
// object built by hand (a block whose first word is a vtable of function pointers), because Mono
// hands a managed COM object back to managed code unwrapped, and the event provider's
// Marshal.ReleaseComObject needs a real COM object.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using vnaACCLShmem;

namespace ShMemStub
{
    /// <summary>
    /// A block of three words: the vtable, a GCHandle of the owning component, the reference count.
    /// </summary>
    internal static class ConnectionPoint
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        private delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr result);

        private delegate int CountMethod(IntPtr self);

        private delegate int AdviseMethod(IntPtr self, IntPtr sink, out int cookie);

        private delegate int UnadviseMethod(IntPtr self, int cookie);

        private delegate int NotImplementedMethod(IntPtr self, IntPtr result);

        private static readonly object s_CountLock = new object();

        // Kept in static fields so that the function pointers stay valid.
        private static readonly QueryInterfaceMethod s_QueryInterface = QueryInterface;

        private static readonly CountMethod s_AddRef = AddRef;

        private static readonly CountMethod s_Release = Release;

        private static readonly AdviseMethod s_Advise = Advise;

        private static readonly UnadviseMethod s_Unadvise = Unadvise;

        private static readonly NotImplementedMethod s_NotImplemented = NotImplemented;

        /// <summary>
        /// IUnknown, then IConnectionPoint: GetConnectionInterface, GetConnectionPointContainer,
        /// Advise, Unadvise, EnumConnections.
        /// </summary>
        private static readonly IntPtr s_Vtable = MakeVtable(s_QueryInterface, s_AddRef, s_Release, s_NotImplemented, s_NotImplemented, s_Advise, s_Unadvise, s_NotImplemented);

        private static IntPtr MakeVtable(params Delegate[] methods)
        {
            IntPtr vtable = Marshal.AllocHGlobal(methods.Length * IntPtr.Size);
            for (int i = 0; i < methods.Length; i++)
            {
                Marshal.WriteIntPtr(vtable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
            }
            return vtable;
        }

        /// <summary>
        /// A new connection point of the component, with one reference.
        /// </summary>
        public static IntPtr Create(ShMemComponent owner)
        {
            IntPtr self = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(self, s_Vtable);
            Marshal.WriteIntPtr(self, IntPtr.Size, GCHandle.ToIntPtr(GCHandle.Alloc(owner)));
            Marshal.WriteIntPtr(self, 2 * IntPtr.Size, (IntPtr)1);
            return self;
        }

        private static ShMemComponent Owner(IntPtr self)
        {
            return (ShMemComponent)GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size)).Target;
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            if (iid == IID_IUnknown || iid == typeof(IConnectionPoint).GUID)
            {
                AddRef(self);
                result = self;
                return 0;
            }
            result = IntPtr.Zero;
            return E_NOINTERFACE;
        }

        private static int AddRef(IntPtr self)
        {
            return Count(self, 1);
        }

        private static int Release(IntPtr self)
        {
            int count = Count(self, -1);
            if (count == 0)
            {
                GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size)).Free();
                Marshal.FreeHGlobal(self);
            }
            return count;
        }

        private static int Count(IntPtr self, int change)
        {
            lock (s_CountLock)
            {
                int count = (int)Marshal.ReadIntPtr(self, 2 * IntPtr.Size) + change;
                Marshal.WriteIntPtr(self, 2 * IntPtr.Size, (IntPtr)count);
                return count;
            }
        }

        /// <summary>
        /// The sink is the CCW of the library's sink helper; Mono gives back the managed object.
        /// </summary>
        private static int Advise(IntPtr self, IntPtr sink, out int cookie)
        {
            cookie = Owner(self).Advise((_IShMemAccessEvents)Marshal.GetObjectForIUnknown(sink));
            return 0;
        }

        private static int Unadvise(IntPtr self, int cookie)
        {
            Owner(self).Unadvise(cookie);
            return 0;
        }

        private static int NotImplemented(IntPtr self, IntPtr result)
        {
            return E_NOTIMPL;
        }
    }
}
