/*
 * Runs one channel end to end within a single process. It first shows that opening a drain before
 * any source exists fails, then makes a source and a drain on the named channel, sends each
 * argument once as text and once as UTF-8 bytes, and prints the channel's figures. After that it
 * runs the heartbeat, calls the trace methods and closes both sides. The three counters are shared
 * between the event handlers, which may run on other threads, and Main, which polls them through
 * Wait before each next step.
 */
using System;
using System.Text;
using System.Threading;
using ShMemStub;

namespace vnaACCLShmem.Example
{
    /// <summary>
    /// Makes one process the source and the drain of a channel, and prints what each side sees.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Counts text and binary messages seen by either side's handlers; Main waits until it
        /// equals the number of messages sent.
        /// </summary>
        private static int s_Messages;

        /// <summary>
        /// Bumped by every OnEvent on either side, not only by heartbeats.
        /// </summary>
        private static int s_Heartbeats;

        /// <summary>
        /// Main waits for 1 once the drain attaches and for 2 once the source has closed.
        /// </summary>
        private static int s_StateChanges;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono Example.exe <channel name> <text> [<text> ...]");
                // Exit code 2 marks wrong usage; a full run returns 0.
                return 2;
            }
            string name = args[0];
            // Must run before the first new ShMemAccess, which the registration makes creatable.
            ComRuntime.Register();
            try
            {
                // The object is thrown away; only the exception's type and message are printed.
                new ShMemAccess().OpenDrain(name);
            }
            catch (Exception e)
            {
                Console.WriteLine("OpenDrain(\"" + name + "\") before any source: " + e.GetType().Name + ": " + e.Message);
            }

            ShMemAccess source = new ShMemAccess();
            ShMemAccess drain = new ShMemAccess();
            source.CreateSource(name, 4096);
            // Handlers are attached before OpenDrain so that the source's state change for the
            // drain attaching is not missed.
            Listen("source", ComRuntime.Events(source));
            Listen("drain", ComRuntime.Events(drain));
            drain.OpenDrain(name);
            Wait(() => s_StateChanges == 1);

            // Each argument takes two channel numbers. With the texts a and b, text goes on 1 and
            // 3 and bytes on 2 and 4, so channel ends at 4, the message count awaited below.
            int channel = 0;
            for (int i = 1; i < args.Length; i++)
            {
                source.SendText(++channel, args[i]);
                source.SendBinary(++channel, Encoding.UTF8.GetBytes(args[i]));
            }
            Wait(() => s_Messages == channel);
            PrintFigures("source", source);
            PrintFigures("drain", drain);

            source.SetHeartbeatEnable(true);
            // Waits for at least three OnEvent calls before turning the heartbeat off again.
            Wait(() => s_Heartbeats >= 3);
            source.SetHeartbeatEnable(false);

            source.EnableTPrint(true);
            bool tracing = false;
            // The flag comes back through the ref argument, not as a return value.
            source.IsTPrintEnabled(ref tracing);
            Console.WriteLine("trace on: " + tracing + " (TPRINT lines go to standard error)");
            source.TPrint(1);
            source.TPrintL(2, channel);
            source.TPrintS(3, name);
            source.TPrintLS(4, channel, name);

            source.Close();
            // The second state change is the drain seeing the source detach.
            Wait(() => s_StateChanges == 2);
            drain.Close();
            Console.WriteLine("closed: source initialized " + source.IsInitialized() + ", drain initialized " + drain.IsInitialized());
            return 0;
        }

        private static void Listen(string side, _IShMemAccessEvents_Event events)
        {
            events.OnEvent += (id, hint1, hint2) =>
            {
                Console.WriteLine(side + " OnEvent " + id + " " + hint1 + " " + hint2);
                Interlocked.Increment(ref s_Heartbeats);
            };
            events.OnError += (id, hint1, hint2, text) => Console.WriteLine(side + " OnError " + id + " " + hint1 + " " + hint2 + " " + text);
            events.OnStateChange += id =>
            {
                Console.WriteLine(side + " OnStateChange " + id);
                Interlocked.Increment(ref s_StateChanges);
            };
            events.OnTextMessage += (channel, text) =>
            {
                Console.WriteLine(side + " OnTextMessage channel " + channel + ": " + text);
                Interlocked.Increment(ref s_Messages);
            };
            events.OnBinaryMessage += (channel, payload) =>
            {
                // The payload arrives typed as object and is cast to byte[] both to print its
                // bytes and to decode them.
                Console.WriteLine(side + " OnBinaryMessage channel " + channel + ": " + BitConverter.ToString((byte[])payload) + " (\"" + Encoding.UTF8.GetString((byte[])payload) + "\")");
                Interlocked.Increment(ref s_Messages);
            };
        }

        private static void PrintFigures(string side, ShMemAccess shm)
        {
            Console.WriteLine(side + ": IsSourceActive " + shm.IsSourceActive() + ", IsDrainActive " + shm.IsDrainActive()
                + ", GetQueueCount " + shm.GetQueueCount() + ", GetShMemCapacity " + shm.GetShMemCapacity() + ", GetShMemAvailable " + shm.GetShMemAvailable());
        }

        /// <summary>
        /// Waits at most five seconds for the events to arrive.
        /// </summary>
        private static void Wait(Func<bool> arrived)
        {
            // SpinUntil gives false once 5000 ms pass without the condition holding; the run then
            // goes on regardless.
            if (!SpinWait.SpinUntil(arrived, 5000))
            {
                Console.WriteLine("(timed out waiting for events)");
            }
        }
    }
}
