// Stand-in for the native shared-memory messaging component (class 36E2DA26-89C8-48C8-B62A-77EE28FCF30C),
// which this machine cannot have. A channel is the file /dev/shm/<Name>, mapped by its source and
// its drain: a header, then a ring of MemorySize bytes holding each message as kind, channel
// number, length and payload.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using vnaACCLShmem;

namespace ShMemStub
{
    /// <summary>
    /// The stand-in's own view of IShMemAccess: same IID, members and order. SendBinary takes the
    /// pointer to the first element that Mono hands over for a byte[].
    /// </summary>
    [ComVisible(true), Guid("1E820AEB-A4BB-4D29-A93D-6847D854C511"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IShMemAccessView
    {
        void OpenDrain([MarshalAs(UnmanagedType.BStr)] string Name);
        void CreateSource([MarshalAs(UnmanagedType.BStr)] string Name, int MemorySize);
        bool IsInitialized();
        bool IsSource();
        bool IsDrain();
        void Close();
        int GetQueueCount();
        int GetShMemCapacity();
        int GetShMemAvailable();
        bool IsSourceActive();
        bool IsDrainActive();
        void SendText(int channel, [MarshalAs(UnmanagedType.BStr)] string txt);
        void SetHeartbeatEnable(bool Val);
        bool GetHeartbeatEnable();
        void SendBinary(int channel, IntPtr data);
        void TPrint(int eid);
        void TPrintL(int eid, int v);
        void TPrintS(int eid, [MarshalAs(UnmanagedType.BStr)] string s);
        void TPrintLS(int eid, int v, [MarshalAs(UnmanagedType.BStr)] string s);
        void EnableTPrint(bool v);
        void IsTPrintEnabled(ref bool v);
    }

    /// <summary>
    /// The stand-in's view of IConnectionPointContainer, handing out the connection point as the
    /// hand-built COM object it is.
    /// </summary>
    [ComVisible(true), Guid("B196B284-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPointContainerView
    {
        void EnumConnectionPoints(out IntPtr ppEnum);
        void FindConnectionPoint(ref Guid riid, out IntPtr ppCP);
    }

    /// <summary>
    /// One object is one side of a channel: its source or its drain. A worker thread puts the
    /// source's heartbeats, delivers the drain's messages and watches the other side's flag.
    /// </summary>
    [ComVisible(true), Guid("36E2DA26-89C8-48C8-B62A-77EE28FCF30C"), ClassInterface(ClassInterfaceType.None)]
    public sealed class ShMemComponent : IShMemAccessView, IConnectionPointContainerView
    {
        private const int RingSizeAt = 0, WrittenAt = 8, ReadAt = 16, SentAt = 24, TakenAt = 32, SourceAttachedAt = 40, DrainAttachedAt = 44, HeaderSize = 48;

        private const int TextKind = 1, BinaryKind = 2, HeartbeatKind = 3, RecordHeaderSize = 12;

        private readonly object m_Lock = new object();

        private readonly Dictionary<int, _IShMemAccessEvents> m_Sinks = new Dictionary<int, _IShMemAccessEvents>();

        private int m_NextCookie;

        private string m_Path;

        private MemoryMappedFile m_File;

        /// <summary>
        /// Null while this object is neither a source nor a drain.
        /// </summary>
        private MemoryMappedViewAccessor m_View;

        private bool m_IsSource;

        private int m_RingSize;

        private Thread m_Worker;

        private volatile bool m_Stop;

        private volatile bool m_Heartbeat;

        private uint m_HeartbeatCount;

        private bool m_TPrint;

        public void CreateSource(string Name, int MemorySize)
        {
            if (string.IsNullOrEmpty(Name) || MemorySize <= 0)
            {
                throw new ArgumentException("a source needs a name and a size above 0");
            }
            this.Attach(Name, true, MemorySize);
        }

        public void OpenDrain(string Name)
        {
            if (!File.Exists(Path.Combine("/dev/shm", Name)))
            {
                throw new FileNotFoundException("no such channel", Name);
            }
            this.Attach(Name, false, 0);
        }

        private void Attach(string name, bool isSource, int memorySize)
        {
            lock (this.m_Lock)
            {
                if (this.m_View != null)
                {
                    throw new InvalidOperationException("already a source or a drain");
                }
                this.m_Path = Path.Combine("/dev/shm", name);
                this.m_File = isSource
                    ? MemoryMappedFile.CreateFromFile(this.m_Path, FileMode.Create, null, HeaderSize + memorySize)
                    : MemoryMappedFile.CreateFromFile(this.m_Path, FileMode.Open);
                this.m_View = this.m_File.CreateViewAccessor();
                if (isSource)
                {
                    this.m_View.Write(RingSizeAt, memorySize);
                }
                this.m_IsSource = isSource;
                this.m_RingSize = this.m_View.ReadInt32(RingSizeAt);
                this.m_View.Write(isSource ? SourceAttachedAt : DrainAttachedAt, 1);
                bool peerAttached = this.m_View.ReadInt32(isSource ? DrainAttachedAt : SourceAttachedAt) != 0;
                this.m_Stop = false;
                this.m_Worker = new Thread(() => this.Work(peerAttached)) { IsBackground = true };
                this.m_Worker.Start();
            }
        }

        private void Work(bool peerAttached)
        {
            Stopwatch sinceBeat = Stopwatch.StartNew();
            while (!this.m_Stop)
            {
                if (!this.m_IsSource)
                {
                    this.Deliver();
                }
                else if (this.m_Heartbeat && sinceBeat.ElapsedMilliseconds >= 100)
                {
                    sinceBeat.Restart();
                    this.Put(HeartbeatKind, 0, BitConverter.GetBytes(++this.m_HeartbeatCount));
                }
                bool attached = this.m_View.ReadInt32(this.m_IsSource ? DrainAttachedAt : SourceAttachedAt) != 0;
                if (attached != peerAttached)
                {
                    peerAttached = attached;
                    this.Raise(sink => sink.OnStateChange(attached ? 1u : 2u));
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Takes every message the source has published, in order, and raises it on the sinks.
        /// </summary>
        private void Deliver()
        {
            long read = this.m_View.ReadInt64(ReadAt);
            long written = this.m_View.ReadInt64(WrittenAt);
            Thread.MemoryBarrier();
            while (read < written)
            {
                byte[] head = this.ReadRing(read, RecordHeaderSize);
                int kind = BitConverter.ToInt32(head, 0), channel = BitConverter.ToInt32(head, 4);
                byte[] payload = this.ReadRing(read + RecordHeaderSize, BitConverter.ToInt32(head, 8));
                read += RecordHeaderSize + payload.Length;
                this.m_View.Write(ReadAt, read);
                this.m_View.Write(TakenAt, this.m_View.ReadInt64(TakenAt) + 1);
                if (kind == TextKind)
                {
                    this.Raise(sink => sink.OnTextMessage(channel, Encoding.Unicode.GetString(payload)));
                }
                else if (kind == BinaryKind)
                {
                    this.Raise(sink => sink.OnBinaryMessage(channel, payload));
                }
                else if (kind == HeartbeatKind)
                {
                    this.Raise(sink => sink.OnEvent(1, BitConverter.ToUInt32(payload, 0), 0));
                }
            }
        }

        private byte[] ReadRing(long position, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = this.m_View.ReadByte(HeaderSize + (position + i) % this.m_RingSize);
            }
            return bytes;
        }

        /// <summary>
        /// Puts one message into the ring; one that does not fit is dropped and raises OnError.
        /// </summary>
        private void Put(int kind, int channel, byte[] payload)
        {
            int needed = RecordHeaderSize + payload.Length;
            int free;
            lock (this.m_Lock)
            {
                if (this.m_View == null || !this.m_IsSource)
                {
                    throw new InvalidOperationException("only a source sends");
                }
                free = this.Free();
                if (needed <= free)
                {
                    long written = this.m_View.ReadInt64(WrittenAt);
                    byte[] record = new byte[needed];
                    BitConverter.GetBytes(kind).CopyTo(record, 0);
                    BitConverter.GetBytes(channel).CopyTo(record, 4);
                    BitConverter.GetBytes(payload.Length).CopyTo(record, 8);
                    payload.CopyTo(record, RecordHeaderSize);
                    for (int i = 0; i < needed; i++)
                    {
                        this.m_View.Write(HeaderSize + (written + i) % this.m_RingSize, record[i]);
                    }
                    this.m_View.Write(SentAt, this.m_View.ReadInt64(SentAt) + 1);
                    Thread.MemoryBarrier();
                    this.m_View.Write(WrittenAt, written + needed);
                    return;
                }
            }
            this.Raise(sink => sink.OnError(1, (uint)needed, (uint)free, "channel full"));
        }

        private int Free()
        {
            return this.m_RingSize - (int)(this.m_View.ReadInt64(WrittenAt) - this.m_View.ReadInt64(ReadAt));
        }

        private void Raise(Action<_IShMemAccessEvents> call)
        {
            _IShMemAccessEvents[] sinks;
            lock (this.m_Sinks)
            {
                sinks = this.m_Sinks.Values.ToArray();
            }
            foreach (_IShMemAccessEvents sink in sinks)
            {
                call(sink);
            }
        }

        public void SendText(int channel, string txt)
        {
            this.Put(TextKind, channel, Encoding.Unicode.GetBytes(txt ?? ""));
        }

        /// <summary>
        /// On 64-bit Mono the word before an array's first element holds its length.
        /// </summary>
        public void SendBinary(int channel, IntPtr data)
        {
            byte[] payload = new byte[data == IntPtr.Zero ? 0 : (int)Marshal.ReadIntPtr(data, -IntPtr.Size)];
            if (payload.Length > 0)
            {
                Marshal.Copy(data, payload, 0, payload.Length);
            }
            this.Put(BinaryKind, channel, payload);
        }

        /// <summary>
        /// This side detaches and its worker stops; a source also removes the channel's file.
        /// </summary>
        public void Close()
        {
            if (this.m_View == null)
            {
                return;
            }
            this.m_Stop = true;
            this.m_Worker.Join();
            lock (this.m_Lock)
            {
                this.m_View.Write(this.m_IsSource ? SourceAttachedAt : DrainAttachedAt, 0);
                this.m_View.Dispose();
                this.m_File.Dispose();
                this.m_View = null;
                if (this.m_IsSource)
                {
                    File.Delete(this.m_Path);
                }
                this.m_IsSource = false;
            }
        }

        public bool IsInitialized()
        {
            lock (this.m_Lock)
            {
                return this.m_View != null;
            }
        }

        public bool IsSource()
        {
            lock (this.m_Lock)
            {
                return this.m_View != null && this.m_IsSource;
            }
        }

        public bool IsDrain()
        {
            lock (this.m_Lock)
            {
                return this.m_View != null && !this.m_IsSource;
            }
        }

        public bool IsSourceActive()
        {
            return this.Figure(view => view.ReadInt32(SourceAttachedAt)) != 0;
        }

        public bool IsDrainActive()
        {
            return this.Figure(view => view.ReadInt32(DrainAttachedAt)) != 0;
        }

        public int GetQueueCount()
        {
            return (int)this.Figure(view => view.ReadInt64(SentAt) - view.ReadInt64(TakenAt));
        }

        public int GetShMemCapacity()
        {
            return (int)this.Figure(view => this.m_RingSize);
        }

        public int GetShMemAvailable()
        {
            return (int)this.Figure(view => this.Free());
        }

        /// <summary>
        /// A figure of the channel, 0 while this object is neither a source nor a drain.
        /// </summary>
        private long Figure(Func<MemoryMappedViewAccessor, long> read)
        {
            lock (this.m_Lock)
            {
                return this.m_View == null ? 0 : read(this.m_View);
            }
        }

        public void SetHeartbeatEnable(bool Val)
        {
            this.m_Heartbeat = Val;
        }

        public bool GetHeartbeatEnable()
        {
            return this.m_Heartbeat;
        }

        public void EnableTPrint(bool v)
        {
            this.m_TPrint = v;
        }

        public void IsTPrintEnabled(ref bool v)
        {
            v = this.m_TPrint;
        }

        public void TPrint(int eid)
        {
            this.Trace(eid.ToString());
        }

        public void TPrintL(int eid, int v)
        {
            this.Trace(eid + " " + v);
        }

        public void TPrintS(int eid, string s)
        {
            this.Trace(eid + " " + s);
        }

        public void TPrintLS(int eid, int v, string s)
        {
            this.Trace(eid + " " + v + " " + s);
        }

        private void Trace(string line)
        {
            if (this.m_TPrint)
            {
                Console.Error.WriteLine("TPRINT " + line);
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IntPtr ppCP)
        {
            if (riid != typeof(_IShMemAccessEvents).GUID)
            {
                throw new COMException("no connection point for that interface", unchecked((int)0x80040200));
            }
            ppCP = ConnectionPoint.Create(this);
        }

        public void EnumConnectionPoints(out IntPtr ppEnum)
        {
            // Asking this stub to enumerate its connection points throws, unlike the COM
            // IConnectionPointContainer contract, which hands back an enumerator over the object's
            // connection points.
            throw new NotImplementedException();
        }

        internal int Advise(_IShMemAccessEvents sink)
        {
            lock (this.m_Sinks)
            {
                this.m_Sinks.Add(++this.m_NextCookie, sink);
                return this.m_NextCookie;
            }
        }

        internal void Unadvise(int cookie)
        {
            lock (this.m_Sinks)
            {
                this.m_Sinks.Remove(cookie);
            }
        }
    }
}
