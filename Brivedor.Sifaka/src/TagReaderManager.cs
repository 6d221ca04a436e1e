/*
 * Wraps an ITagReader, re-raising its status events with the manager as sender and running
 * StartMonitoringStatus on a background STA thread. StopReading signals the reader to stop and
 * drops the thread without joining it.
 */
using System.Threading;

namespace Brivedor.Sifaka
{
    public class TagReaderManager
    {
        private ITagReader reader;

        private Thread thread;

        public event StatusChangedEventHandler StatusChanged;

        public TagReaderManager(ITagReader reader)
        {
            this.reader = reader;

            reader.StatusChanged += reader_StatusChanged;
        }

        private void reader_StatusChanged(object sender, TagReaderEventArgs args)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, args);
            }
        }



        public bool IsReaderConnected()
        {
            return this.reader.IsReaderConnected();
        }

        public bool IsReading
        {
            // Counts as reading only while the thread is alive, so a monitoring call that has
            // returned reads false.
            get { return this.thread != null && this.thread.IsAlive; }
        }


        public void StartReading(int timeout)
        {
            if (this.IsReading)
            {
                this.StopReading();
            }

            ThreadStart start = () => { 
                this.reader.StartMonitoringStatus(timeout); 
            };

            this.thread = new Thread(start);
            // Must come before Start, because SetApartmentState throws once the thread has
            // started.
            this.thread.SetApartmentState(ApartmentState.STA);

            // Background, so a running monitor cannot keep the process alive.
            this.thread.IsBackground = true;

            this.thread.Start();
        }

        public void StopReading()
        {
            if (this.thread != null)
            {
                this.reader.StopMonitoringStatus();
                this.thread = null;
            }
        }

    }
}
