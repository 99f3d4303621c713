// Stand-in for BepInEx.Configuration: ConfigFile binds entries, keeps the values it read from its
// .cfg file for entries not bound yet, and writes every entry back ("[Section]", "Key = Value" with
// "##" description and "#" default/range comments) on each change; AcceptableValueRange clamps;
// KeyboardShortcut reads its key and modifiers from Input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (minValue.CompareTo(maxValue) >= 0) throw new ArgumentException("minValue must be lower than maxValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public override object Clamp(object value)
        {
            var v = (T)value;
            if (MinValue.CompareTo(v) > 0) return MinValue;
            if (MaxValue.CompareTo(v) < 0) return MaxValue;
            return v;
        }
        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + TomlConverter.Write(MinValue) + " to " + TomlConverter.Write(MaxValue);
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? ""; AcceptableValues = acceptableValues;
        }
    }

    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// Section and key are kept as given here. BepInEx's ConfigDefinition throws
        /// ArgumentException for names that contain characters such as '=', a newline, a tab, a
        /// backslash, quotes or square brackets, or that have leading or trailing whitespace.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && o.Section == Section && o.Key == Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, ConfigDescription desc)
        {
            ConfigFile = file; Definition = def; SettingType = type; Description = desc ?? new ConfigDescription("");
            DefaultValue = Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(defaultValue) : defaultValue;
        }

        public string GetSerializedValue() => TomlConverter.Write(BoxedValue);
        public void SetSerializedValue(string raw)
        {
            // A value that fails to parse is dropped silently in this stub. BepInEx also keeps the
            // current value, but logs a warning that names the setting.
            try { BoxedValue = TomlConverter.Read(raw, SettingType); }
            catch (Exception) { /* an unreadable value keeps the current one, as the loader does */ }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, ConfigDescription desc)
            : base(file, def, typeof(T), defaultValue, desc)
        {
            _value = (T)DefaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                T v = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (Equals(v, _value)) return;
                _value = v;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnEntryChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public sealed class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        // True when the file held a value for this setting that no entry has taken yet.
        public bool HasUnboundValue(string section, string key) => _orphans.ContainsKey(new ConfigDefinition(section, key));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlConverter.CanConvert(typeof(T))) throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system");
            var def = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(def, out var had)) return (ConfigEntry<T>)had;
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            _entries[def] = entry;
            if (_orphans.TryGetValue(def, out var raw))
            {
                _orphans.Remove(def);
                bool save = SaveOnConfigSet; SaveOnConfigSet = false;
                entry.SetSerializedValue(raw);
                SaveOnConfigSet = save;
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnEntryChanged() { if (SaveOnConfigSet) Save(); }

        // Reads the file: values of bound entries are set, the rest wait for their Bind.
        public void Reload()
        {
            string section = "";
            foreach (var rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(def, out var e))
                {
                    bool save = SaveOnConfigSet; SaveOnConfigSet = false;
                    e.SetSerializedValue(value);
                    SaveOnConfigSet = save;
                }
                else _orphans[def] = value;
            }
        }

        // Reads one value of another .cfg file without binding it (null when absent).
        public static string ReadRawValue(string path, string section, string key)
        {
            if (!File.Exists(path)) return null;
            var tmp = new ConfigFile(path, false);
            return tmp._orphans.TryGetValue(new ConfigDefinition(section, key), out var v) ? v : null;
        }

        /// <summary>
        /// The file written here starts directly with the first section. BepInEx's own Save puts a
        /// header above it with the owning plug-in's name, version and GUID.
        /// </summary>
        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            var all = _entries.Select(kv => (kv.Key, (object)kv.Value))
                .Concat(_orphans.Select(kv => (kv.Key, (object)kv.Value)))
                .GroupBy(x => x.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal);
            foreach (var grp in all)
            {
                sb.Append('[').Append(grp.Key).Append("]\n\n");
                foreach (var (def, obj) in grp.OrderBy(x => x.Key.Key, StringComparer.Ordinal))
                {
                    if (obj is ConfigEntryBase e)
                    {
                        if (e.Description.Description.Length > 0) sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                        sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(TomlConverter.Write(e.DefaultValue)).Append('\n');
                        if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                        sb.Append(def.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                    }
                    else sb.Append(def.Key).Append(" = ").Append((string)obj).Append("\n\n");
                }
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey; Modifiers = (modifiers ?? new KeyCode[0]).ToArray();
        }

        // Down in this frame, with every modifier held.
        public bool IsDown() =>
            MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && (Modifiers ?? new KeyCode[0]).All(Input.GetKey);

        public override string ToString() =>
            MainKey == KeyCode.None ? "" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers ?? new KeyCode[0]));

        /// <summary>
        /// In this stub, an unknown key name throws from Enum.Parse; SetSerializedValue then keeps
        /// the old value. BepInEx's Deserialize catches the error, logs it and returns Empty. It
        /// also accepts ',', ';' and '|' as separators.
        /// </summary>
        public static KeyboardShortcut Deserialize(string s)
        {
            var keys = s.Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
        public override bool Equals(object o) => o is KeyboardShortcut k && k.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
    }

    // Text form of each supported setting type in the .cfg file.
    internal static class TomlConverter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Only string, bool, int, float, Vector2, KeyboardShortcut and enums can be bound in this
        /// stub. BepInEx also converts the other numeric types, such as double or long, so binding
        /// one of those throws here but not in BepInEx.
        /// </summary>
        public static bool CanConvert(Type t) =>
            t == typeof(string) || t == typeof(bool) || t == typeof(int) || t == typeof(float) ||
            t == typeof(Vector2) || t == typeof(KeyboardShortcut) || t.IsEnum;

        public static string Write(object v)
        {
            switch (v)
            {
                case null: return "";
                case string s: return s.Replace("\\", "\\\\").Replace("\n", "\\n");
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString("R", Inv);
                case int i: return i.ToString(Inv);
                case Vector2 p: return "{\"x\":" + p.x.ToString("R", Inv) + ",\"y\":" + p.y.ToString("R", Inv) + "}";
                default: return v.ToString();
            }
        }

        public static object Read(string s, Type t)
        {
            if (t == typeof(string)) return s.Replace("\\n", "\n").Replace("\\\\", "\\");
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(float)) return float.Parse(s, NumberStyles.Float, Inv);
            if (t == typeof(int)) return int.Parse(s, NumberStyles.Integer, Inv);
            if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(Vector2))
            {
                var nums = s.Trim('{', '}').Split(',').Select(p => float.Parse(p.Substring(p.IndexOf(':') + 1), NumberStyles.Float, Inv)).ToArray();
                return new Vector2(nums[0], nums[1]);
            }
            throw new ArgumentException("unsupported type " + t);
        }
    }
}

namespace HarmonyLib
{
    // BepInEx ships HarmonyX, whose Harmony.UnpatchSelf removes this instance's patches.
    public static class HarmonyXCompat
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
