/*
 * Defines a tag reader contract: status-change events, a connection check, and starting and
 * stopping status monitoring.
 */
namespace Brivedor.Sifaka
{
    public delegate void StatusChangedEventHandler(object sender, TagReaderEventArgs args);

    public interface ITagReader
    {
        event StatusChangedEventHandler StatusChanged;
        bool IsReaderConnected();
        void StartMonitoringStatus(int delay);
        void StopMonitoringStatus();
    }
}
