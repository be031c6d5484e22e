// Stand-in for BepInEx 5, the mod loader; no part of the plug-in.
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID => guid;
        public string Name => name;
    }

    public class BepInDependency(string guid) : Attribute;

    public static class Paths { public static string ConfigPath = Path.GetFullPath("BepInEx/config"); }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string name)
    {
        public void LogError(object data) => Console.WriteLine($"[{name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile(string path)
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private Dictionary<string, string> _file = Read(path);
        public EventHandler SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var e = new ConfigEntry<T>(this, $"[{section}]{key}", defaultValue, description);
            if (_file.TryGetValue(e.Path, out var text)) e.SetSerializedValue(text);
            _entries.Add(e);
            Save();
            return e;
        }

        public void Reload()
        {
            lock (this)
            {
                _file = Read(path);
                foreach (var e in _entries)
                    if (_file.TryGetValue(e.Path, out var text)) e.SetSerializedValue(text);
            }
        }

        public void Save()
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, string.Concat(_entries.GroupBy(e => e.Path.Split(']')[0]).Select(g => g.Key + "]\n\n" + string.Concat(g.Select(e =>
                    $"## {e.Description.Description}\n{e.Path.Split(']')[1]} = {Text(e.BoxedValue)}\n\n")))));
            }
        }

        internal static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        private static Dictionary<string, string> Read(string path)
        {
            var d = new Dictionary<string, string>();
            string section = "";
            foreach (var s in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : [])
            {
                int eq = s.IndexOf('=');
                if (s.StartsWith('[')) section = s;
                else if (!s.StartsWith('#') && eq > 0) d[section + s[..eq].Trim()] = s[(eq + 1)..].Trim();
            }
            return d;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Path;
        public ConfigDescription Description;
        public abstract object BoxedValue { get; set; }
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string path, T value, ConfigDescription description) =>
            (_file, Path, _value, Description) = (file, path, value, description);

        // Locked, so a reload under way can't undo it.
        public T Value
        {
            get => _value;
            set
            {
                lock (_file)
                {
                    if (Equals(_value, value)) return;
                    _value = value;
                    SettingChanged?.Invoke(this, EventArgs.Empty);
                    _file.SettingChanged?.Invoke(this, EventArgs.Empty);
                    _file.Save();
                }
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        public override void SetSerializedValue(string value)
        {
            if (value != ConfigFile.Text(_value))
                BoxedValue = typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                    : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public abstract class AcceptableValueBase;

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        public string Description => description;
        public object[] Tags => tags;
    }

    public struct KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        public bool IsDown() => Input.GetKeyDown(mainKey) && modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", modifiers.Prepend(mainKey));

        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys[1..]);
        }
    }
}
