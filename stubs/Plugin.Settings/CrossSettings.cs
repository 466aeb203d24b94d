// Stand-in for Plugin.Settings (CrossSettings.Current, ISettings): a real key-value store, one JSON file per
// store name (the default store or the fileName given) in the phone's app data folder, like Android's shared preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using AndroidStub;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Plugin.Settings' ISettings also has members this interface lacks, such as Remove and Clear,
    /// so a key can only be removed here by storing a null string.
    /// </summary>
    public interface ISettings
    {
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        float GetValueOrDefault(string key, float defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, float value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    /// <summary>Values are kept as invariant text; a value that does not read as the asked type gives the default,
    /// and storing a null string removes the key.</summary>
    public class SettingsImplementation : ISettings
    {
        static readonly object gate = new object();
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        static string PathOf(string fileName)
            => Path.Combine(Phone.DataDir, "shared_prefs", (fileName ?? "Settings") + ".json");

        static Dictionary<string, string> Load(string fileName)
        {
            var path = PathOf(fileName);
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        static T Get<T>(string key, T defaultValue, string fileName, Func<string, (bool, T)> parse)
        {
            string text;
            lock (gate)
            {
                if (!Load(fileName).TryGetValue(key, out text))
                {
                    return defaultValue;
                }
            }
            var (ok, value) = parse(text);
            return ok ? value : defaultValue;
        }

        static bool Set(string key, string text, string fileName)
        {
            lock (gate)
            {
                var values = Load(fileName);
                if (text == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = text;
                }
                var path = PathOf(fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
            return true;
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
            => Get(key, defaultValue, fileName, t => (int.TryParse(t, NumberStyles.Integer, inv, out var v), v));

        public float GetValueOrDefault(string key, float defaultValue, string fileName = null)
            => Get(key, defaultValue, fileName, t => (float.TryParse(t, NumberStyles.Float, inv, out var v), v));

        public double GetValueOrDefault(string key, double defaultValue, string fileName = null)
            => Get(key, defaultValue, fileName, t => (double.TryParse(t, NumberStyles.Float, inv, out var v), v));

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
            => Get(key, defaultValue, fileName, t => (bool.TryParse(t, out var v), v));

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            => Get(key, defaultValue, fileName, t => (true, t));

        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null)
            => Get(key, defaultValue, fileName, t => (DateTime.TryParse(t, inv, DateTimeStyles.RoundtripKind, out var v), v));

        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(inv), fileName);

        public bool AddOrUpdateValue(string key, float value, string fileName = null) => Set(key, value.ToString("R", inv), fileName);

        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value.ToString("R", inv), fileName);

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(), fileName);

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);

        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value.ToString("O", inv), fileName);

        public bool Contains(string key, string fileName = null)
        {
            lock (gate)
            {
                return Load(fileName).ContainsKey(key);
            }
        }
    }
}
