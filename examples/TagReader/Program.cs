/*
 * Runs a scripted session against the simulated PC/SC layer and returns 0 only if every stage's
 * event arrives in time, otherwise 1. The StatusChanged handler adds each event to the shared
 * events list under its lock. Main moves to the next simulator step only once WaitFor sees at
 * least 1, 2, 3 and then 4 events recorded in total.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brivedor.Sifaka;
using Subsembly.SmartCard.PcSc;

namespace TagReaderExample
{
    /// <summary>
    /// Plugs a simulated SCL010 reader in, reads a tag put on and taken off it, unplugs it, and prints
    /// every event the TagReaderManager forwarded.
    /// </summary>
    public static class Program
    {
        private const string READER = "SCM Microsystems Inc. SCL010 Contactless Reader 0";

        private static readonly List<TagReaderEventArgs> events = new List<TagReaderEventArgs>();

        public static int Main()
        {
            SCardSimulator.PlugIn(READER, "SCL010-0042");
            using (WindowsTagReader reader = new WindowsTagReader())
            {
                TagReaderManager manager = new TagReaderManager(reader);
                manager.StatusChanged += (sender, args) =>
                {
                    lock (events) { events.Add(args); }
                    Console.WriteLine(Name(args.Status) + " " + (args.Serial ?? "-"));
                };
                Console.WriteLine("readers: " + string.Join(", ", reader.ConnectedReaders));
                manager.StartReading(200);
                // Do always returns true, so each simulator action can sit inside the && chain.
                // Short-circuiting means the first WaitFor that times out skips every later step.
                // StopReading and the exit code still run after that.
                bool ok = WaitFor(1)
                    && Do(() => SCardSimulator.PutCard(READER, new byte[] { 0x04, 0xA1, 0x3C, 0x5D })) && WaitFor(2)
                    && Do(() => SCardSimulator.RemoveCard(READER)) && WaitFor(3)
                    && Do(() => SCardSimulator.Unplug(READER)) && WaitFor(4);
                manager.StopReading();
                Console.WriteLine(ok ? "done" : "timed out");
                return ok ? 0 : 1;
            }
        }

        /// <summary>The reader's own name of a status (several names share a value, so ToString may pick another).</summary>
        private static string Name(TagReaderStatus status)
        {
            switch (status)
            {
                case TagReaderStatus.ReaderConnected: return "ReaderConnected";
                case TagReaderStatus.ReaderWithTag: return "ReaderWithTag";
                case TagReaderStatus.ReaderWithoutTags: return "ReaderWithoutTags";
                case TagReaderStatus.ReaderDisconnected: return "ReaderDisconnected";
                case TagReaderStatus.Terminating: return "Terminating";
                default: return status.ToString();
            }
        }

        private static bool Do(Action action)
        {
            action();
            return true;
        }

        private static bool WaitFor(int count)
        {
            // One hundred polls with a 50 ms sleep between them give each stage roughly five
            // seconds before WaitFor returns false.
            for (int i = 0; i < 100; i++)
            {
                // The count is cumulative over the whole run, so WaitFor(3) is satisfied by any
                // three events, not a third new one.
                lock (events) { if (events.Count >= count) return true; }
                Thread.Sleep(50);
            }
            return false;
        }
    }
}
