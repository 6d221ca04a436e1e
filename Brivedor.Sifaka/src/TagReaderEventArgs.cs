/*
 * Carries a reader status and a serial string as event arguments; both are set once at
 * construction and exposed only through read-only properties.
 */
using System;

namespace Brivedor.Sifaka
{
    public class TagReaderEventArgs:EventArgs
    {
        private TagReaderStatus status;

        private String serial;


        public TagReaderEventArgs(TagReaderStatus status ,String serial)
        {
            this.status = status;
            this.serial = serial;
        }


        public TagReaderStatus Status
        {
            get { return status; }
        }

        public String Serial
        {
            get { return serial; }
        }
    }
}
