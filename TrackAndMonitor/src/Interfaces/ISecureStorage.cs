/*
 * Declares keyed secure storage of bytes or strings, with calls to retrieve, delete and check for
 * a key.
 */
namespace TrackAndMonitor.Interfaces
{
    public interface ISecureStorage
    {
        void Store(string key, byte[] dataBytes);

        byte[] Retrieve(string key);

        void Delete(string key);

        bool Contains(string key);

        void StoreString(string key, string dataString);

        string RetrieveString(string key);
    }
}
