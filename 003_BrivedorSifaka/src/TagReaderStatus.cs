namespace Brivedor.Sifaka
{
    public enum TagReaderStatus
    {
        /// <summary>
        /// Values are not contiguous; compare by name, not by order.
        /// </summary>
        Error = 1000,

        ReaderDisconnected = 2,
        ReaderConnected = 1,

        TagTouched = 13,
        TagRemoved = 12,
        TagPut = 11,
    }
}
