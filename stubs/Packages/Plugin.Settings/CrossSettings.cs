// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings): key/value settings kept in a JSON file,
// by default <LocalApplicationData>/POST/settings.json; POST_SETTINGS or CrossSettings.FilePath picks another.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
        void Remove(string key);
        bool Contains(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly JsonFileSettings _settings = new JsonFileSettings();

        public static ISettings Current => _settings.Loaded();

        // Setting it reads the settings from the new file; later writes go there.
        public static string FilePath
        {
            get => _settings.Loaded().Path;
            set => _settings.Load(value);
        }

        /// <summary>
        /// Keeps every setting in one JSON file and rewrites the whole file on each change, unlike
        /// the package, which stores values in the platform's preference store, such as Android
        /// SharedPreferences.
        /// </summary>
        private sealed class JsonFileSettings : ISettings
        {
            private readonly object _lock = new object();
            private JObject _values;

            public string Path { get; private set; }

            public JsonFileSettings Loaded()
            {
                lock (_lock)
                    if (_values == null)
                        Load(Environment.GetEnvironmentVariable("POST_SETTINGS") is string p && p != "" ? p
                            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "POST", "settings.json"));
                return this;
            }

            public void Load(string path)
            {
                lock (_lock)
                {
                    Path = path;
                    if (!File.Exists(path))
                        _values = new JObject();
                    else
                        using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
                            _values = JObject.Load(reader);
                }
            }

            public T GetValueOrDefault<T>(string key, T defaultValue = default)
            {
                lock (_lock)
                    return _values.TryGetValue(key, out var token) ? token.ToObject<T>() : defaultValue;
            }

            public string GetValueOrDefault(string key, string defaultValue) => GetValueOrDefault<string>(key, defaultValue);

            public bool AddOrUpdateValue<T>(string key, T value)
            {
                lock (_lock)
                {
                    var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                    if (_values.TryGetValue(key, out var old) && JToken.DeepEquals(old, token))
                        return false;
                    _values[key] = token;
                    Save();
                    return true;
                }
            }

            public void Remove(string key)
            {
                lock (_lock)
                    if (_values.Remove(key))
                        Save();
            }

            public bool Contains(string key)
            {
                lock (_lock)
                    return _values.ContainsKey(key);
            }

            private void Save()
            {
                var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path, _values.ToString(Formatting.Indented));
            }
        }
    }
}
