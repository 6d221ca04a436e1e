// Stand-in for Subsembly.SmartCard (card access over PC/SC): answers from the simulated readers and cards of SCardSimulator.
using System;
using Subsembly.SmartCard.PcSc;

namespace Subsembly.SmartCard
{
    public class CardCommandAPDU
    {
        public byte CLA, INS, P1, P2;
        public int Le;

        public CardCommandAPDU(byte cla, byte ins, byte p1, byte p2, int le)
        {
            CLA = cla; INS = ins; P1 = p1; P2 = p2; Le = le;
        }
    }

    public class CardResponseAPDU
    {
        private readonly byte[] data;

        public CardResponseAPDU(byte[] data, int sw)
        {
            this.data = data;
            SW = sw;
        }

        public int SW { get; private set; }

        public bool IsSuccessful { get { return SW == 0x9000; } }

        public byte[] GetData()
        {
            return (byte[])data.Clone();
        }
    }

    public class CardExpress
    {
        private readonly SCardResourceManager manager;
        private string reader;
        private SCardAccessMode mode;

        public CardExpress(SCardResourceManager manager)
        {
            this.manager = manager;
        }

        public bool IsConnected { get { return reader != null; } }

        /// <summary>
        /// protocols is ignored, and an Exclusive connection does not lock others out of the reader
        /// as it does in PC/SC.
        /// </summary>
        public void Connect(string name, SCardAccessMode mode, SCardProtocolIdentifiers protocols)
        {
            manager.CheckContext();
            lock (SCardSimulator.Sync)
            {
                SCardSimulator.Reader found = SCardSimulator.Find(name);
                if (mode != SCardAccessMode.Direct && found.Card == null)
                {
                    throw new SCardException(SCardException.E_CODE_NO_SMARTCARD, "No card on the reader " + name + ".");
                }
            }
            reader = name;
            this.mode = mode;
        }

        /// <summary>
        /// disposition is ignored; in PC/SC it chooses whether the card is left, reset, unpowered
        /// or ejected.
        /// </summary>
        public void Disconnect(SCardDisposition disposition)
        {
            reader = null;
        }

        /// <summary>The reader's serial, read over the direct connection.</summary>
        public string VendorIFDSerialNo
        {
            get
            {
                lock (SCardSimulator.Sync)
                {
                    SCardSimulator.Reader found = SCardSimulator.Find(Connected());
                    if (found.SerialFailures > 0)
                    {
                        found.SerialFailures--;
                        throw new SCardException(SCardException.E_CODE_READER_UNAVAILABLE, "The reader serial could not be read.");
                    }
                    return found.Serial;
                }
            }
        }

        /// <summary>Answers Get Data (FF CA 00 00) with the card's identifier; any other command is not supported.</summary>
        public CardResponseAPDU SendCommand(CardCommandAPDU command)
        {
            lock (SCardSimulator.Sync)
            {
                // The card is read as it is now, so a card swapped after Connect answers without
                // the removed-card error PC/SC gives.
                SCardSimulator.Reader found = SCardSimulator.Find(Connected());
                if (mode == SCardAccessMode.Direct || found.Card == null)
                {
                    throw new SCardException(SCardException.E_CODE_NO_SMARTCARD, "No card to send the command to.");
                }
                if (command.CLA == 0xFF && command.INS == 0xCA && command.P1 == 0x00 && command.P2 == 0x00)
                {
                    int length = command.Le == 0 ? found.Card.Length : Math.Min(command.Le, found.Card.Length);
                    byte[] data = new byte[length];
                    Array.Copy(found.Card, data, length);
                    return new CardResponseAPDU(data, 0x9000);
                }
                return new CardResponseAPDU(new byte[0], 0x6A81);
            }
        }

        private string Connected()
        {
            if (reader == null)
            {
                throw new SCardException(SCardException.E_CODE_INVALID_HANDLE, "Not connected.");
            }
            return reader;
        }
    }
}
