// Stand-in for Xamarin.Essentials' SecureStorage: string values by key, kept in a file in the app's private
// data folder on the phone (where Essentials keeps its store).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using AndroidStub;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Phone.DataDir, "shared_prefs", Phone.AppPackageName + ".xamarinessentials.json");

        public static Task<string> GetAsync(string key)
        {
            lock (Gate) return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                bool removed = values.Remove(key);
                Save(values);
                return removed;
            }
        }

        private static Dictionary<string, string> Load()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        private static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Values are written here as plain JSON, unlike Essentials, which encrypts each value
            // with a key kept in the Android Keystore.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}
