/*
 * Exercises the channel with xunit through the coclass and the event provider. Every test instance
 * gets its own channel name plus a fresh source and drain. Handlers push strings into one blocking
 * queue, and Next takes from it with a five second limit, so the asserts check events in the order
 * they arrive. Dispose closes the drain before the source.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using ShMemStub;
using Xunit;

namespace vnaACCLShmem.Tests
{
    /// <summary>
    /// Each test runs a fresh channel through <c>new ShMemAccess()</c> and the event provider.
    /// </summary>
    public sealed class ShMemAccessTests : IDisposable
    {
        /// <summary>
        /// A new name per test instance keeps tests from sharing a channel file.
        /// </summary>
        private readonly string m_Name = "shmem-test-" + Guid.NewGuid().ToString("N");

        private readonly ShMemAccess m_Source;

        private readonly ShMemAccess m_Drain;

        /// <summary>
        /// Written by event handlers on other threads and read by Next on the test thread.
        /// </summary>
        private readonly BlockingCollection<string> m_Seen = new BlockingCollection<string>();

        public ShMemAccessTests()
        {
            ComRuntime.Register();
            this.m_Source = new ShMemAccess();
            this.m_Drain = new ShMemAccess();
        }

        public void Dispose()
        {
            // Both are closed even in tests that never attached them, which relies on Close
            // returning early on an object that is not attached.
            this.m_Drain.Close();
            this.m_Source.Close();
        }

        private string Next()
        {
            string item;
            // Fails the test when nothing arrives within 5000 ms instead of blocking forever.
            Assert.True(this.m_Seen.TryTake(out item, 5000), "no event within 5 s");
            return item;
        }

        [Fact]
        public void TextAndBinaryMessagesReachTheDrainInOrder()
        {
            this.m_Source.CreateSource(this.m_Name, 4096);
            // The drain's handlers go on before OpenDrain so that no message is delivered before
            // they exist.
            _IShMemAccessEvents_Event drain = ComRuntime.Events(this.m_Drain);
            drain.OnTextMessage += (channel, text) => this.m_Seen.Add(channel + " text " + text);
            drain.OnBinaryMessage += (channel, payload) => this.m_Seen.Add(channel + " binary " + BitConverter.ToString((byte[])payload));
            this.m_Drain.OpenDrain(this.m_Name);

            this.m_Source.SendText(1, "first");
            this.m_Source.SendBinary(2, new byte[] { 0, 127, 255 });
            this.m_Source.SendText(3, "dritte Nachricht");

            Assert.Equal("1 text first", this.Next());
            Assert.Equal("2 binary 00-7F-FF", this.Next());
            Assert.Equal("3 text dritte Nachricht", this.Next());
        }

        [Fact]
        public void FiguresCountQueuedBytesAndAMessageThatDoesNotFitRaisesOnError()
        {
            this.m_Source.CreateSource(this.m_Name, 64);
            ComRuntime.Events(this.m_Source).OnError += (id, needed, free, text) => this.m_Seen.Add(id + " " + needed + " " + free + " " + text);
            Assert.Equal(64, this.m_Source.GetShMemCapacity());
            Assert.Equal(64, this.m_Source.GetShMemAvailable());

            // A record is 12 bytes of kind, channel and length, then the payload (UTF-16 text).
            this.m_Source.SendText(1, "abcd");
            Assert.Equal(1, this.m_Source.GetQueueCount());
            // "abcd" is 4 UTF-16 characters, 8 bytes, so the record takes 12 + 8 = 20 of the 64
            // bytes, leaving 44.
            Assert.Equal(44, this.m_Source.GetShMemAvailable());

            this.m_Source.SendBinary(2, new byte[40]);
            // A 40-byte payload needs 12 + 40 = 52 bytes against 44 free, so the message is
            // dropped and OnError reports id 1, 52 needed and 44 free, with the queue and free
            // space unchanged.
            Assert.Equal("1 52 44 channel full", this.Next());
            Assert.Equal(1, this.m_Source.GetQueueCount());
            Assert.Equal(44, this.m_Source.GetShMemAvailable());
        }

        [Fact]
        public void RolesAndPeerStateFollowAttachAndClose()
        {
            // No source has created the channel yet.
            Assert.Throws<FileNotFoundException>(() => this.m_Drain.OpenDrain(this.m_Name));
            this.m_Source.CreateSource(this.m_Name, 256);
            ComRuntime.Events(this.m_Source).OnStateChange += id => this.m_Seen.Add("source " + id);
            ComRuntime.Events(this.m_Drain).OnStateChange += id => this.m_Seen.Add("drain " + id);
            Assert.True(this.m_Source.IsInitialized() && this.m_Source.IsSource() && !this.m_Source.IsDrain());
            Assert.True(this.m_Source.IsSourceActive());
            Assert.False(this.m_Source.IsDrainActive());

            this.m_Drain.OpenDrain(this.m_Name);
            // The source sees the drain attach as state 1.
            Assert.Equal("source 1", this.Next());
            Assert.True(this.m_Drain.IsDrain() && this.m_Drain.IsSourceActive() && this.m_Drain.IsDrainActive());

            this.m_Source.Close();
            // The drain sees the source detach as state 2.
            Assert.Equal("drain 2", this.Next());
            Assert.False(this.m_Source.IsInitialized() || this.m_Drain.IsSourceActive());
            // Closing the source removed the channel, so even a fresh object cannot open it as a
            // drain.
            Assert.Throws<FileNotFoundException>(() => new ShMemAccess().OpenDrain(this.m_Name));
        }

        [Fact]
        public void HeartbeatRaisesOnEventAtTheDrainAndTheTraceSwitchReadsBack()
        {
            this.m_Source.CreateSource(this.m_Name, 256);
            ComRuntime.Events(this.m_Drain).OnEvent += (id, number, hint) => this.m_Seen.Add(id + " " + number);
            this.m_Drain.OpenDrain(this.m_Name);

            this.m_Source.SetHeartbeatEnable(true);
            Assert.True(this.m_Source.GetHeartbeatEnable());
            // Heartbeats arrive as OnEvent with id 1 and a count starting at 1.
            Assert.Equal("1 1", this.Next());
            Assert.Equal("1 2", this.Next());

            bool enabled = true;
            this.m_Source.IsTPrintEnabled(ref enabled);
            // Trace output starts off; the initial true shows the call overwrote the variable.
            Assert.False(enabled);
            this.m_Source.EnableTPrint(true);
            this.m_Source.IsTPrintEnabled(ref enabled);
            Assert.True(enabled);
        }

        /// <summary>
        /// Sends the text and then "end", whose arrival at a handler on another provider shows that
        /// every handler has had the text; returns what the handlers under test saw.
        /// </summary>
        private List<string> Round(string text)
        {
            // Both texts go on channel 0, so only their order tells them apart.
            this.m_Source.SendText(0, text);
            this.m_Source.SendText(0, "end");
            List<string> seen = new List<string>();
            for (string item = this.Next(); item != "end"; item = this.Next())
            {
                seen.Add(item);
            }
            return seen;
        }

        [Fact]
        public void ProviderAddsRemovesAndDisposesHandlers()
        {
            this.m_Source.CreateSource(this.m_Name, 4096);
            this.m_Drain.OpenDrain(this.m_Name);
            // This "end" handler sits on a separate provider, so it stays attached while the
            // handlers under test are removed and disposed.
            ComRuntime.Events(this.m_Drain).OnTextMessage += (channel, text) => { if (text == "end") this.m_Seen.Add(text); };
            _IShMemAccessEvents_Event events = ComRuntime.Events(this.m_Drain);
            _IShMemAccessEvents_OnTextMessageEventHandler handler = (channel, text) => { if (text != "end") this.m_Seen.Add(text); };

            events.OnTextMessage += handler;
            // Adding the same delegate twice gives two deliveries per message.
            events.OnTextMessage += handler;
            Assert.Equal(new[] { "a", "a" }, this.Round("a"));

            events.OnTextMessage -= handler;
            Assert.Equal(new[] { "b" }, this.Round("b"));

            // Removing a delegate that was never added changes nothing.
            events.OnTextMessage -= (channel, text) => this.m_Seen.Add("never added");
            Assert.Equal(new[] { "c" }, this.Round("c"));

            // The last remove releases the connection point; the next add looks it up again.
            events.OnTextMessage -= handler;
            Assert.Empty(this.Round("d"));
            events.OnTextMessage += handler;
            events.OnTextMessage += handler;
            Assert.Equal(new[] { "e", "e" }, this.Round("e"));

            ((IDisposable)events).Dispose();
            Assert.Empty(this.Round("f"));
        }
    }
}
