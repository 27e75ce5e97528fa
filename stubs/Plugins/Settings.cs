// Stand-in for Plugin.Settings (Xam.Plugins.Settings): the app's key/value settings, kept in a JSON file
// in the app's data folder so that they last across starts. Xamarin.Essentials' Preferences uses the same store.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Unlike Plugin.Settings, whose ISettings also has Remove, Contains and OpenAppSettings and
    /// overloads for long, double, float, decimal, DateTime and Guid, this stub has only the
    /// string, int and bool overloads and Clear.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new SettingsImplementation());
        public static ISettings Current => implementation.Value;
    }

    public class SettingsImplementation : ISettings
    {
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => SettingsStore.Get(fileName, key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => SettingsStore.Get(fileName, key, defaultValue);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => SettingsStore.Get(fileName, key, defaultValue);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => SettingsStore.Set(fileName, key, value);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => SettingsStore.Set(fileName, key, value);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => SettingsStore.Set(fileName, key, value);
        public void Clear(string fileName = null) => SettingsStore.Clear(fileName);
    }

    /// <summary>
    /// The settings files: settings.json (or settings-NAME.json for a named file) in the app's data folder
    /// ($BRIDAVEL_DATA, else ~/.bridavel). Each change is written at once; a file is read again whenever the
    /// data folder has changed.
    /// </summary>
    public static class SettingsStore
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, JObject> loaded = new Dictionary<string, JObject>();

        public static string PathOf(string fileName) =>
            Path.Combine(AndroidStandIn.Host.DataDir, string.IsNullOrEmpty(fileName) ? "settings.json" : "settings-" + fileName + ".json");

        static JObject Load(string path)
        {
            if (loaded.TryGetValue(path, out var values)) return values;
            values = new JObject();
            if (File.Exists(path))
            {
                try { values = JObject.Parse(File.ReadAllText(path)); }
                catch (Exception) { values = new JObject(); }
            }
            loaded[path] = values;
            return values;
        }

        static void Save(string path, JObject values) => AndroidStandIn.Host.WriteFile(path, values.ToString());

        public static T Get<T>(string fileName, string key, T defaultValue)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                var token = Load(PathOf(fileName))[key];
                if (token == null || token.Type == JTokenType.Null) return defaultValue;
                try { return token.ToObject<T>(); }
                catch (Exception) { return defaultValue; }
            }
        }

        public static bool Set<T>(string fileName, string key, T value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                var path = PathOf(fileName);
                var values = Load(path);
                if (value == null) values.Remove(key);
                else values[key] = JToken.FromObject(value);
                Save(path, values);
                return true;
            }
        }

        public static void Clear(string fileName)
        {
            lock (gate)
            {
                var path = PathOf(fileName);
                Load(path).RemoveAll();
                Save(path, loaded[path]);
            }
        }
    }
}
