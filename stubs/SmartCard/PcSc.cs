// Stand-in for Subsembly.SmartCard.PcSc (PC/SC resource manager, a device API): simulates readers and cards that a host plugs in.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Subsembly.SmartCard.PcSc
{
    public enum SCardContextScope { User = 0, System = 2 }

    public enum SCardAccessMode { Exclusive = 1, Shared = 2, Direct = 3 }

    public enum SCardDisposition { Leave = 0, Reset = 1, Unpower = 2, Eject = 3 }

    [Flags]
    public enum SCardProtocolIdentifiers { Undefined = 0, T0 = 1, T1 = 2, Raw = 0x10000 }

    [Flags]
    public enum SCardTrackStates
    {
        Unaware = 0x0000, Ignore = 0x0001, Changed = 0x0002, Unknown = 0x0004, Unavailable = 0x0008,
        Empty = 0x0010, Present = 0x0020, AtrMatch = 0x0040, Exclusive = 0x0080, InUse = 0x0100,
        Mute = 0x0200, Unpowered = 0x0400
    }

    public struct SCardTrackStateInfo
    {
        public string sReaderName;
        public SCardTrackStates nCurrentState;
        public SCardTrackStates nEventState;
    }

    public class SCardException : Exception
    {
        public const int E_CODE_READER_UNAVAILABLE = unchecked((int)0x80100017);
        public const int E_CODE_NO_SMARTCARD = unchecked((int)0x8010000C);
        public const int E_CODE_INVALID_HANDLE = unchecked((int)0x80100003);

        public int Code { get; private set; }

        public SCardException(int code, string message) : base(message)
        {
            Code = code;
        }
    }

    /// <summary>
    /// The simulated PC/SC world: readers a host plugs in and takes away, cards it puts on them. Each change
    /// raises the reader's event counter, carried in the high 16 bits of the event state as PC/SC does.
    /// </summary>
    public static class SCardSimulator
    {
        internal class Reader
        {
            public string Serial;
            public byte[] Card;
            public int Counter;
            public int SerialFailures;
        }

        internal static readonly object Sync = new object();
        internal static readonly Dictionary<string, Reader> Readers = new Dictionary<string, Reader>();

        public static void PlugIn(string name, string serial) { Change(name, r => r.Serial = serial, true); }

        public static void Unplug(string name) { lock (Sync) { Readers.Remove(name); Monitor.PulseAll(Sync); } }

        public static void PutCard(string name, byte[] uid) { Change(name, r => r.Card = uid, false); }

        public static void RemoveCard(string name) { Change(name, r => r.Card = null, false); }

        /// <summary>The next count reads of the reader's serial fail, as a reader that is still starting up.</summary>
        public static void FailSerialReads(string name, int count) { Change(name, r => r.SerialFailures = count, false); }

        private static void Change(string name, Action<Reader> change, bool create)
        {
            lock (Sync)
            {
                Reader reader;
                if (!Readers.TryGetValue(name, out reader))
                {
                    if (!create)
                    {
                        throw new InvalidOperationException("No simulated reader named " + name);
                    }
                    Readers[name] = reader = new Reader();
                }
                change(reader);
                reader.Counter++;
                Monitor.PulseAll(Sync);
            }
        }

        internal static Reader Find(string name)
        {
            Reader reader;
            if (name == null || !Readers.TryGetValue(name, out reader))
            {
                throw new SCardException(SCardException.E_CODE_READER_UNAVAILABLE, "The reader " + name + " is unavailable.");
            }
            return reader;
        }

        internal static SCardTrackStates StateOf(Reader reader)
        {
            // Only Present or Empty is set, never InUse, Exclusive, Mute or the other flags a
            // PC/SC reader reports.
            SCardTrackStates state = reader.Card != null ? SCardTrackStates.Present : SCardTrackStates.Empty;
            return (SCardTrackStates)(((reader.Counter & 0xFFFF) << 16) | (int)state);
        }
    }

    public class SCardResourceManager : IDisposable
    {
        private bool valid;

        /// <summary>
        /// The scope is ignored and the context never fails to open, unlike PC/SC, which fails when
        /// its service is not running.
        /// </summary>
        public void EstablishContext(SCardContextScope scope)
        {
            valid = true;
        }

        public bool IsValidContext()
        {
            return valid;
        }

        public void Dispose()
        {
            valid = false;
        }

        internal void CheckContext()
        {
            if (!valid)
            {
                throw new SCardException(SCardException.E_CODE_INVALID_HANDLE, "No valid PC/SC context.");
            }
        }

        public void ListReaders(List<string> readers)
        {
            CheckContext();
            lock (SCardSimulator.Sync)
            {
                readers.AddRange(SCardSimulator.Readers.Keys);
            }
        }

        /// <summary>
        /// Waits up to timeout milliseconds for the reader's state to differ from nCurrentState; true with
        /// nEventState filled (Changed set) when it does, false when the time runs out.
        /// </summary>
        public bool GetStatusChange(int timeout, ref SCardTrackStateInfo state)
        {
            CheckContext();
            // A negative timeout ends the wait at once, so the PC/SC INFINITE timeout, 0xFFFFFFFF
            // or -1 as an int, does not wait here.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (SCardSimulator.Sync)
            {
                while (true)
                {
                    SCardTrackStates now = SCardSimulator.StateOf(SCardSimulator.Find(state.sReaderName));
                    if (state.nCurrentState == SCardTrackStates.Unaware || now != (state.nCurrentState & ~SCardTrackStates.Changed))
                    {
                        state.nEventState = now | SCardTrackStates.Changed;
                        return true;
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(SCardSimulator.Sync, left);
                }
            }
        }
    }
}
