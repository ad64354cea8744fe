// Stand-in for the BepInEx 6 (IL2CPP) host that loads the plug-in; BepInEx is a host and is not
// rebuilt here. Only the members the plug-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    /// <summary>The host sets Config and Log, then calls Load; Unload when the plug-in is unloaded.</summary>
    public abstract class BasePlugin
    {
        public ConfigFile Config { get; set; } = null!;
        public ManualLogSource Log { get; set; } = null!;
        public abstract void Load();
        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A .cfg file of "Key = Value" lines under "[Section]" headers; "#" starts a comment line.</summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _fileValues = [];
        private readonly Dictionary<(string, string), object> _entries = [];

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            var section = string.Empty;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1].Trim();
                else if (!line.StartsWith("#") && equals > 0) _fileValues[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        public event EventHandler? SettingChanged;

        /// <summary>A value in the file that does not convert to T leaves the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out var existing)) return (ConfigEntry<T>)existing;
            var value = defaultValue;
            if (_fileValues.TryGetValue((section, key), out var text))
                try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch { }
            var entry = new ConfigEntry<T>(this, value);
            _entries[(section, key)] = entry;
            return entry;
        }

        internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private T _value;
        internal ConfigEntry(ConfigFile file, T value) { _file = file; _value = value; }

        public T Value
        {
            get => _value;
            set { if (EqualityComparer<T>.Default.Equals(_value, value)) return; _value = value; _file.OnSettingChanged(); }
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}
