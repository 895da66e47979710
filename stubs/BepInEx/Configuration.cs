// Replacement of BepInEx's configuration: entries bound by section and key, kept in one text file
// grouped by section with each entry's description. A value saved in the file wins over the
// default at Bind; one that does not parse falls back to the default, and one outside its acceptable
// range is clamped to the range's nearest end. Setting an entry's Value saves the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace BepInEx.Configuration
{
    public abstract partial class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToDescriptionString() => $"# Acceptable value range: From {ConfigFile.Format(MinValue)} to {ConfigFile.Format(MaxValue)}";
    }

    public partial class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }
    }

    public abstract partial class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        /// <summary>The default when there is no value, else the value clamped to the acceptable range.</summary>
        protected object Accept(object value)
        {
            AcceptableValueBase range = Description.AcceptableValues;
            return value == null ? DefaultValue : range != null ? range.Clamp(value) : value;
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, defaultValue, description)
        {
            m_value = defaultValue;
        }

        public T Value
        {
            get => m_value;
            set
            {
                // Setting Value here always saves the file, even when the new value equals the old
                // one, unlike BepInEx, which returns early on an equal value and otherwise raises
                // SettingChanged.
                m_value = (T)Accept(value);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        internal void Load(string text)
        {
            m_value = (T)Accept(ConfigFile.Parse(text, typeof(T)));
        }
    }

    public partial class ConfigFile
    {
        private readonly BepInPlugin m_owner;
        private readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> m_saved = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, BepInPlugin owner = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            m_owner = owner;
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }

            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    m_saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // A key bound again with another type is replaced by a new entry here, unlike BepInEx,
            // where the cast to ConfigEntry<T> fails. This stub also accepts any section or key
            // text and any T, while BepInEx rejects invalid characters and types its converter
            // does not know.
            if (m_entries.TryGetValue((section, key), out ConfigEntryBase bound) && bound is ConfigEntry<T> existing)
            {
                return existing;
            }

            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (m_saved.TryGetValue((section, key), out string text))
            {
                entry.Load(text);
            }
            m_entries[(section, key)] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            foreach (ConfigEntryBase e in m_entries.Values)
            {
                m_saved[(e.Section, e.Key)] = Format(e.BoxedValue);
            }

            var text = new StringBuilder();
            if (m_owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {m_owner.Name} v{m_owner.Version}");
                text.AppendLine($"## Plugin GUID: {m_owner.GUID}");
            }
            foreach (var group in m_saved.Keys.GroupBy(k => k.Item1).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine().AppendLine($"[{group.Key}]");
                foreach ((string section, string key) in group)
                {
                    m_entries.TryGetValue((section, key), out ConfigEntryBase e);
                    text.AppendLine();
                    if (e != null)
                    {
                        foreach (string descLine in e.Description.Description.Split('\n'))
                        {
                            text.AppendLine("## " + descLine.TrimEnd('\r'));
                        }
                        text.AppendLine("# Setting type: " + e.DefaultValue.GetType().Name);
                        text.AppendLine("# Default value: " + Format(e.DefaultValue));
                        if (e.Description.AcceptableValues != null)
                        {
                            text.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                        }
                    }
                    text.AppendLine($"{key} = {m_saved[(section, key)]}");
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal static string Format(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case IFormattable f when value.GetType().IsPrimitive:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                case string s:
                    return s;
                case Enum e:
                    return e.ToString();
                case null:
                    return "";
            }

            // Structs such as Vector3: their public float fields as {"x":1,"y":2,"z":3}.
            IEnumerable<string> fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => $"\"{f.Name}\":{Format(f.GetValue(value))}");
            return "{" + string.Join(",", fields) + "}";
        }

        /// <summary>The value that the text stands for, or null when it does not parse.</summary>
        internal static object Parse(string text, Type type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(bool))
            {
                return bool.TryParse(text, out bool b) ? b : null;
            }
            if (type == typeof(int))
            {
                return int.TryParse(text, NumberStyles.Integer, inv, out int i) ? i : null;
            }
            if (type == typeof(float))
            {
                return float.TryParse(text, NumberStyles.Float, inv, out float f) ? f : null;
            }
            if (type.IsEnum)
            {
                return Enum.TryParse(type, text, true, out object e) && Enum.IsDefined(type, e) ? e : null;
            }

            object boxed = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Match m = Regex.Match(text, "\"" + field.Name + "\"\\s*:\\s*([^,}]+)");
                object v = m.Success ? Parse(m.Groups[1].Value.Trim(), field.FieldType) : null;
                if (v == null)
                {
                    return null;
                }
                field.SetValue(boxed, v);
            }
            return boxed;
        }
    }
}
