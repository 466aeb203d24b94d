namespace TrackAndMonitor.Interfaces
{
    /// <summary>
    /// The app's local database (DBManager).
    /// </summary>
    public interface IDBManager
    {
    }
}
