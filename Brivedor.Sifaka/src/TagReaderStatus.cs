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

        // The names the reader and the app read, each the member that means the same.
        ReaderWithTag = TagPut,
        ReaderWithoutTags = TagRemoved,
        Terminating = Error,

        Connected = ReaderConnected,
        Disconnected = ReaderDisconnected,
        Detected = TagPut,
        Timeout = TagRemoved,
        READ_TAG = TagPut,

        /// <summary>
        /// No change since the last status.
        /// </summary>
        Unchanged = 0,
    }
}
