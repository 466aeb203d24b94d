using System;
using TrackAndMonitor.Interfaces;

namespace TrackAndMonitor.Droid.Services
{
    /// <summary>
    /// ISecureStorage on the platform's secure store (Xamarin.Essentials); byte values are kept as Base64
    /// under the same keys as strings.
    /// </summary>
    public class SecureStorage : ISecureStorage
    {
        public void Store(string key, byte[] dataBytes) => StoreString(key, Convert.ToBase64String(dataBytes));

        public byte[] Retrieve(string key) => RetrieveString(key) is string text ? Convert.FromBase64String(text) : null;

        public void Delete(string key) => Xamarin.Essentials.SecureStorage.Remove(key);

        public bool Contains(string key) => RetrieveString(key) != null;

        public void StoreString(string key, string dataString) => Xamarin.Essentials.SecureStorage.SetAsync(key, dataString).Wait();

        public string RetrieveString(string key) => Xamarin.Essentials.SecureStorage.GetAsync(key).Result;
    }
}
