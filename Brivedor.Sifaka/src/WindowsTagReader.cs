/*
 * Watches one named contactless reader through PC/SC and raises StatusChanged when the reader
 * appears or disappears, or when a tag is placed or removed. StartMonitoringStatus blocks its
 * caller in a loop, so it should run on its own thread. Each pass recreates the resource manager,
 * waits up to the given delay for a state change, and then reads the reader or tag serial over a
 * short-lived connection. StopMonitoringStatus clears a flag that the loop checks between passes.
 * The previous field makes sure that a status already reported is not raised again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Subsembly.SmartCard;
using Subsembly.SmartCard.PcSc;

namespace Brivedor.Sifaka
{
    /// <summary>
    /// An implementation of ITagReader that uses a SCL010 as reader and accesses it through PC/SC.
    /// </summary>
    public class WindowsTagReader : ITagReader, IDisposable
    {

        /// <summary>
        /// Monitoring and serial lookups use only this reader name; ConnectedReaders can list
        /// others, but they are never tracked.
        /// </summary>
        private const string READER_SCL010 = "SCM Microsystems Inc. SCL010 Contactless Reader 0";

        /// <summary>
        /// Keeps the low 16 state-flag bits of the event state, so the bit tests below ignore the
        /// upper bits, which PC/SC uses for an event counter.
        /// </summary>
        private const int EVENT_STATE_MASK = 0xFFFF;

        private SCardResourceManager manager;
        private ILogger logger;
        /// <summary>
        /// Checked only at the top of each pass, so a stop takes effect once the current
        /// GetStatusChange returns, up to delay milliseconds later.
        /// </summary>
        private bool proceed;

        public event StatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Last status raised. Because it starts as ReaderWithoutTags, an empty reader at startup
        /// raises no event.
        /// </summary>
        private TagReaderStatus previous = TagReaderStatus.ReaderWithoutTags;

        public WindowsTagReader(ILogger logger = null)
        {
            this.logger = logger;
            manager = new SCardResourceManager();
            manager.EstablishContext(SCardContextScope.User);
        }

        public void Dispose()
        {
            manager.Dispose();
        }

        /// <summary>
        /// Yields an empty array, never null, when the context is invalid or listing fails; the
        /// failure is logged if a logger exists.
        /// </summary>
        public string[] ConnectedReaders
        {
            get
            {
                try
                {
                    if (manager.IsValidContext())
                    {
                        List<string> readers = new List<string>();
                        manager.ListReaders(readers);
                        return readers.ToArray();
                    }
                }
                catch (Exception e)
                {
                    if (logger != null)
                    {
                        logger.LogException("Failed to retrieve connected readers.", e);
                    }
                }
                return new string[0];
            }
        }

        public bool IsReaderConnected()
        {
            return false;
        }

        /// <summary>
        /// The delay is the wait timeout in milliseconds for each pass. The loop ends only on a
        /// stop request, a thread abort, or an exception other than SCardException.
        /// </summary>
        public void StartMonitoringStatus(int delay)
        {
            string serial = null;
            string tag = null;

            // Set on the first pass and after every SCardException, so the serial, the tag and the
            // tracked state start fresh.
            bool check = true;
            SCardTrackStateInfo trackState = new SCardTrackStateInfo();
            trackState.sReaderName = READER_SCL010;

            proceed = true;

            while (proceed)
            {
                try
                {
                    if (check)
                    {
                        check = false;
                        serial = null;
                        tag = null;

                        // An Unaware current state makes PC/SC report the actual state right away
                        // instead of waiting for a change.
                        trackState.nCurrentState = SCardTrackStates.Unaware;
                        trackState.nEventState = SCardTrackStates.Unaware;
                    }

                    /**
                     * Recycle the SCard resource manager because it has problems with the SCL010 reader in cases when the card is moved away.
                     * This will repeatedly cause an SCardException with the code E_CODE_READER_UNAVAILABLE until this class is restarted again.
                     */
                    manager.Dispose();
                    manager = new SCardResourceManager();
                    manager.EstablishContext(SCardContextScope.User);

                    // A false result, such as a timeout, leaves all state unchanged and the loop
                    // goes to its next pass.
                    if (manager.GetStatusChange(delay, ref trackState))
                    {
                        SCardTrackStates ev = (SCardTrackStates)((int)trackState.nEventState & EVENT_STATE_MASK);
                        if ((ev & SCardTrackStates.Unavailable) == 0)
                        {
                            /*
                             * The specified reader is available.
                             */
                            if (serial == null)
                            {
                                // A null serial stays null, so the lookup is retried on the next
                                // pass that reports the reader as available.
                                serial = RetrieveReaderSerial(READER_SCL010);
                                if (serial != null)
                                {
                                    NotifyStatusChange(TagReaderStatus.ReaderConnected, serial, null);
                                }
                            }

                            if ((ev & SCardTrackStates.Empty) != 0)
                            {
                                /*
                                 * No tag is connected via the reader.
                                 */
                                if (tag != null)
                                {
                                    // Only a tag read earlier in this session triggers the removal
                                    // event, and that event carries the tag's serial.
                                    NotifyStatusChange(TagReaderStatus.ReaderWithoutTags, tag, null);
                                }
                            }
                            else
                            if ((ev & SCardTrackStates.Present) != 0)
                            {
                                /*
                                 * a smart card is availabe, which might not reset (although it is a criteria of the nEventState bit
                                 * mask -- a strange but welcomed bug).
                                 */
                                if ((ev & SCardTrackStates.Mute) == 0 &&
                                    (ev & SCardTrackStates.Unpowered) == 0 &&
                                    (ev & SCardTrackStates.InUse) == 0)
                                {
                                    tag = RetrieveTagSerial(READER_SCL010);
                                    if (tag != null)
                                    {
                                        NotifyStatusChange(TagReaderStatus.ReaderWithTag, tag, null);
                                    }
                                }
                            }
                        }
                        // The unmasked event state becomes the baseline, so the next wait returns
                        // only on a further change.
                        trackState.nCurrentState = trackState.nEventState;
                    }
                }
                catch (SCardException e)
                {
                    // Once a serial is known, a PC/SC error is taken to mean the reader is gone.
                    // For example, unplugging raises ReaderDisconnected. After the 500 ms pause,
                    // check clears serial, so replugging raises ReaderConnected again.
                    if (serial != null)
                    {
                        NotifyStatusChange(TagReaderStatus.ReaderDisconnected, serial, null);
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.LogException("Exception while monitoring", e);
                        }
                    }
                    Thread.Sleep(500);
                    check = true;
                }
                catch (ThreadAbortException)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("Monitoring thread was aborted.");
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (logger != null)
                    {
                        logger.LogDebug("Exception while monitoring.");
                    }

                    /* log the exception and notify about the termination of the state observation.*/
                    NotifyStatusChange(TagReaderStatus.Terminating, null, e);
                    // Any other failure ends monitoring. Listeners receive Terminating, and the
                    // exception is written to the console.
                    break;
                }
            }
        }

        /// <summary>
        /// Only clears the flag; a wait that is in progress is not interrupted.
        /// </summary>
        public void StopMonitoringStatus()
        {
            proceed = false;
        }

        /// <summary>
        /// Returns the reader's vendor serial number, or null after logging a failure. The finally
        /// block disconnects with Leave, so the reader is left as it was.
        /// </summary>
        private string RetrieveReaderSerial(string name)
        {
            CardExpress express = null;

            try
            {
                express = new CardExpress(manager);

                /**
                 * Specifying SCardAccessMode.Shared makes the Connect method throw
                 * an ERROR_SHARING_VIOLATION exception, which is caught and 
                 * cardTerminal is set to STATE_ERROR.  
                 * However, specifying SCardAccessMode.Direct works fine on all (tested) readers.
                 */
                express.Connect(name, SCardAccessMode.Direct, SCardProtocolIdentifiers.Undefined);

                return express.VendorIFDSerialNo;
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.LogException("Exception retrieving reader serial.", e);
                }
                return null;
            }
            finally
            {
                if (express != null && express.IsConnected)
                {
                    express.Disconnect(SCardDisposition.Leave);
                }
            }
        }

        /// <summary>
        /// Connects in shared mode with either T=0 or T=1. The tag's identifier comes back as a hex
        /// string, or null after a logged failure.
        /// </summary>
        private string RetrieveTagSerial(string name)
        {
            CardExpress express = null;

            try
            {
                express = new CardExpress(manager);

                express.Connect(name, SCardAccessMode.Shared, SCardProtocolIdentifiers.T0 | SCardProtocolIdentifiers.T1);

                // This is the PC/SC Get Data command, which asks the reader for the card's
                // identifier. An Le of 0 requests the full length.
                CardCommandAPDU serial = new CardCommandAPDU(0xFF, 0xCA, 0x00, 0x00, 0);

                CardResponseAPDU response = express.SendCommand(serial);
                // BitConverter gives a text form like "04-A2-1B"; removing the dashes turns it
                // into "04A21B".
                return BitConverter.ToString(response.GetData()).Replace("-", "");
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.LogException("Exception retrieving tag serial.", e);
                }
                return null;
            }
            finally
            {
                if (express != null && express.IsConnected)
                {
                    express.Disconnect(SCardDisposition.Leave);
                }
            }
        }

        /// <summary>
        /// The event fires only when the status differs from the last one raised. For example, if
        /// previous is ReaderWithTag, a second ReaderWithTag with a new serial raises nothing.
        /// </summary>
        private void NotifyStatusChange(TagReaderStatus status, String serial, Exception e)
        {
            if (status == TagReaderStatus.Terminating)
            {
                Console.WriteLine("## " + e);
                // Terminating events always carry a null serial.
                serial = null;
            }

            if (StatusChanged != null && previous != status)
            {
                previous = status;
                StatusChanged(this, new TagReaderEventArgs(status, serial));
            }
        }
    }
}
