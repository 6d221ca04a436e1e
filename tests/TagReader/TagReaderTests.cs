/*
 * Tests WindowsTagReader and TagReaderManager against simulated PC/SC readers from SCardSimulator.
 * Each StatusChanged event is recorded with its sender in a list guarded by a lock, because the
 * manager raises them on its worker thread. The constructor unplugs the reader so each test starts
 * without one, and Dispose stops reading and unplugs before disposing the reader. The tests share
 * the simulator's state, so they are placed in one xUnit collection and do not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brivedor.Sifaka;
using Subsembly.SmartCard.PcSc;
using Xunit;

namespace Program.Tests.TagReader
{
    [Collection("PC/SC simulation")]
    public class TagReaderTests : IDisposable
    {
        /// <summary>
        /// The simulator keys its reader state by this name, so plugging, cards and unplugging all
        /// use it.
        /// </summary>
        private const string READER = "SCM Microsystems Inc. SCL010 Contactless Reader 0";

        private readonly List<Tuple<object, TagReaderEventArgs>> events = new List<Tuple<object, TagReaderEventArgs>>();
        private readonly RecordingLogger logger = new RecordingLogger();
        private readonly WindowsTagReader reader;
        private readonly TagReaderManager manager;

        public TagReaderTests()
        {
            // This clears whatever reader a previous test left plugged in.
            SCardSimulator.Unplug(READER);
            reader = new WindowsTagReader(logger);
            manager = new TagReaderManager(reader);
            manager.StatusChanged += (sender, args) => { lock (events) events.Add(Tuple.Create(sender, args)); };
        }

        public void Dispose()
        {
            manager.StopReading();
            SCardSimulator.Unplug(READER);
            Thread.Sleep(300);
            reader.Dispose();
        }

        private void WaitFor(int count)
        {
            // This polls for at most 200 times 25 ms, five seconds in all, and then asserts the
            // exact count, so extra events fail as well.
            for (int i = 0; i < 200 && Count() < count; i++) Thread.Sleep(25);
            Assert.Equal(count, Count());
        }

        private bool Logged(string message)
        {
            // The logger is written from the worker thread, so it is read under the same lock.
            lock (logger.Exceptions) return logger.Exceptions.Contains(message);
        }

        private int Count()
        {
            lock (events) return events.Count;
        }

        [Fact]
        public void ManagerReadsOnAWorkerThreadAndForwardsEveryStatusAsItsSender()
        {
            SCardSimulator.PlugIn(READER, "R-1");
            manager.StartReading(100);
            Assert.True(manager.IsReading);
            WaitFor(1);
            // The sender is the manager, not the reader it wraps.
            Assert.Same(manager, events[0].Item1);
            Assert.Equal(TagReaderStatus.ReaderConnected, events[0].Item2.Status);

            manager.StopReading();
            Assert.False(manager.IsReading);
        }

        [Fact]
        public void ReaderReportsConnectTagOnTagOffAndDisconnectWithTheirSerials()
        {
            SCardSimulator.PlugIn(READER, "R-2");
            Assert.Contains(READER, reader.ConnectedReaders);
            manager.StartReading(100);
            WaitFor(1);
            // The card's bytes are reported as uppercase hex: 0x04, 0xA1, 0x3C give the serial
            // "04A13C".
            SCardSimulator.PutCard(READER, new byte[] { 0x04, 0xA1, 0x3C });
            WaitFor(2);
            SCardSimulator.RemoveCard(READER);
            WaitFor(3);
            SCardSimulator.Unplug(READER);
            WaitFor(4);

            Assert.Equal(new[] { TagReaderStatus.ReaderConnected, TagReaderStatus.ReaderWithTag, TagReaderStatus.ReaderWithoutTags, TagReaderStatus.ReaderDisconnected },
                events.Select(e => e.Item2.Status).ToArray());
            // Connect and disconnect carry the reader's serial, and both tag events carry the
            // tag's serial, including the removal.
            Assert.Equal(new[] { "R-2", "04A13C", "04A13C", "R-2" }, events.Select(e => e.Item2.Serial).ToArray());
        }

        [Fact]
        public void ARepeatedStatusIsRaisedOnce()
        {
            SCardSimulator.PlugIn(READER, "R-3");
            manager.StartReading(100);
            WaitFor(1);
            SCardSimulator.PutCard(READER, new byte[] { 0x01 });
            WaitFor(2);
            // The second card keeps the status at ReaderWithTag, so no event is raised for it.
            SCardSimulator.PutCard(READER, new byte[] { 0x02 });
            Thread.Sleep(400);

            Assert.Equal(2, Count());
        }

        [Fact]
        public void AFailedSerialReadIsRetriedOnTheNextChange()
        {
            SCardSimulator.PlugIn(READER, "R-4");
            // The first serial read fails, so the connect is not reported until the card change
            // brings a new read.
            SCardSimulator.FailSerialReads(READER, 1);
            manager.StartReading(100);
            Thread.Sleep(400);
            Assert.Equal(0, Count());

            SCardSimulator.PutCard(READER, new byte[] { 0x0A });
            WaitFor(2);
            // The retried read reports the connect with the reader's serial before the tag event.
            Assert.Equal("R-4", events[0].Item2.Serial);
            Assert.Equal(TagReaderStatus.ReaderWithTag, events[1].Item2.Status);
        }

        [Fact]
        public void APcScFailureBeforeTheReaderWasSeenIsOnlyLogged()
        {
            // No reader is plugged in, so monitoring fails; this is only logged and raises no
            // event.
            manager.StartReading(100);
            for (int i = 0; i < 200 && !Logged("Exception while monitoring"); i++) Thread.Sleep(25);

            Assert.True(Logged("Exception while monitoring"));
            Assert.Equal(0, Count());
        }

        private class RecordingLogger : ILogger
        {
            public readonly List<string> Exceptions = new List<string>();
            public void LogDebug(string message) { }
            public void LogInfo(string message) { }
            public void LogWarning(string message) { }
            public void LogError(string message) { }
            /// <summary>
            /// Only exception messages are recorded, and under the list's lock because the calls
            /// come from the worker thread.
            /// </summary>
            public void LogException(string message, Exception exception = null) { lock (Exceptions) Exceptions.Add(message); }
        }
    }
}
