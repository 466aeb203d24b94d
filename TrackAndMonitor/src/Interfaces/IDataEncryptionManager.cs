/*
 * Declares AES setup, encryption with an optional fixed IV, and decryption.
 */
namespace TrackAndMonitor.Interfaces
{
    public interface IDataEncryptionManager
    {
        void DataEncryptionSetup();
        string EncryptAes(string data, bool fixedIv = false);
        string DecryptAes(string data);
    }
}
