namespace TrackAndMonitor.Interfaces
{
    /// <summary>
    /// DataEncryptionSetup should run before EncryptAes or DecryptAes is used.
    /// </summary>
    public interface IDataEncryptionManager
    {
        void DataEncryptionSetup();
        string EncryptAes(string data);
        string DecryptAes(string data);
    }
}
