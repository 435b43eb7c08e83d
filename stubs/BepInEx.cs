// Stand-in for BepInEx 5 (plug-in loader): BaseUnityPlugin (Info, Logger, Config made before Awake), the attributes,
// PluginInfo, Paths.ConfigPath (set by the host); ConfigFile (Bind/Save/Reload of a plain .cfg file, invariant culture;
// values read before their entry is bound are kept and written back), ConfigEntry<T> kept inside AcceptableValueRange;
// ManualLogSource printing "[Level  :Source] text" and keeping every line in History; Chainloader (PluginInfos,
// LoadPlugin from a dll path or a type: adds the plug-in to the live manager GameObject so its Awake runs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public string GUID, Name; public Version Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = System.Version.Parse(Version); }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public partial class BepInDependency : Attribute { public BepInDependency(string DependencyGUID) { } }
    public partial class PluginInfo { public BepInPlugin Metadata; public string Location; }
    public static partial class Paths { public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
    public abstract partial class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            // A class without a BepInPlugin attribute fails here with a NullReferenceException on
            // m.GUID, unlike BepInEx, which throws an InvalidOperationException naming the missing
            // attribute.
            var m = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = Bootstrap.Chainloader.PluginInfos.TryGetValue(m.GUID, out var i) ? i : new PluginInfo { Metadata = m, Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(m.Name); Config = new ConfigFile(Path.Combine(Paths.ConfigPath, m.GUID + ".cfg"), false, m);
        }
    }
}
namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        static UnityEngine.GameObject manager;
        public static BaseUnityPlugin LoadPlugin(string assemblyPath) => LoadPlugin(System.Reflection.Assembly.LoadFrom(assemblyPath).GetTypes()
            .First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(BepInPlugin), false)), Path.GetFullPath(assemblyPath));
        public static BaseUnityPlugin LoadPlugin(Type type, string location)
        {
            var m = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
            PluginInfos[m.GUID] = new PluginInfo { Metadata = m, Location = location };
            if (!manager) manager = new UnityEngine.GameObject("BepInEx_Manager");
            return (BaseUnityPlugin)manager.AddComponent(type);
        }
    }
}
namespace BepInEx.Logging
{
    public partial class ManualLogSource
    {
        public static readonly List<string> History = new List<string>();
        readonly string source;
        public ManualLogSource(string sourceName) => source = sourceName;
        /// <summary>
        /// Lines go straight to the console and to the static History list, whereas in BepInEx a
        /// log source hands its events to the registered log listeners, which decide where lines
        /// are written.
        /// </summary>
        void Log(string level, object data) { var l = $"[{level,-7}:{source}] {data}"; lock (History) { History.Add(l); Console.WriteLine(l); } }
        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
    }
}
namespace BepInEx.Configuration
{
    public sealed partial class ConfigDefinition
    {
        public string Section, Key;
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public override bool Equals(object o) => o is ConfigDefinition d && d.Section == Section && d.Key == Key;
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }
    public partial class ConfigDescription
    {
        public string Description; public AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description ?? ""; AcceptableValues = acceptableValues; }
    }
    public abstract partial class AcceptableValueBase { public abstract object Clamp(object value); public abstract string ToDescriptionString(); }
    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue, MaxValue;
        /// <summary>
        /// Any pair is accepted in this stub, unlike BepInEx, which throws an ArgumentException
        /// when minValue is not lower than maxValue.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object v) => MinValue.CompareTo(v) > 0 ? MinValue : MaxValue.CompareTo(v) < 0 ? MaxValue : v;
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }
    public abstract partial class ConfigEntryBase
    {
        internal ConfigFile file; internal object v;
        public ConfigDefinition Definition; public ConfigDescription Description; public Type SettingType; public object DefaultValue;
        internal object Clamp(object x) => Description.AcceptableValues?.Clamp(x) ?? x;
        internal abstract void Changed();
        public object BoxedValue { get => v; set { value = Clamp(value); if (Equals(v, value)) return; v = value; Changed(); if (!file.quiet) file.Save(); } }
        internal static string Text(object v) => v is bool ? v.ToString().ToLowerInvariant() : Convert.ToString(v, CultureInfo.InvariantCulture);
        public string GetSerializedValue() => Text(v);
        public void SetSerializedValue(string value)
        {
            // Convert.ChangeType reads only IConvertible types such as numbers, bools and strings,
            // so a stored enum value fails, is reported and is ignored here, while BepInEx's
            // TomlTypeConverter reads enums too.
            try { BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture); }
            catch (Exception e) { Console.WriteLine($"[Warning:BepInEx] Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }
    }
    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        public event EventHandler SettingChanged;
        internal override void Changed() => SettingChanged?.Invoke(this, EventArgs.Empty);
        public T Value { get => (T)v; set => BoxedValue = value; }
    }
    public partial class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> stored = new Dictionary<ConfigDefinition, string>();
        readonly BepInPlugin owner; readonly string path; internal bool quiet;
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        { path = Path.GetFullPath(configPath); owner = ownerMetadata; if (File.Exists(path)) Reload(); else if (saveOnInit) Save(); }
        public ConfigEntryBase this[string section, string key] => entries[new ConfigDefinition(section, key)];
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var d = new ConfigDefinition(section, key);
            if (entries.TryGetValue(d, out var old)) return (ConfigEntry<T>)old;
            var e = new ConfigEntry<T> { file = this, Definition = d, SettingType = typeof(T), DefaultValue = defaultValue, Description = configDescription ?? new ConfigDescription("") };
            e.v = e.Clamp(defaultValue); entries[d] = e;
            if (stored.TryGetValue(d, out var s)) { quiet = true; e.SetSerializedValue(s); quiet = false; stored.Remove(d); }
            Save();
            return e;
        }
        public void Reload()
        {
            // No ConfigReloaded event is raised after reading, unlike BepInEx's ConfigFile.Reload.
            quiet = true; stored.Clear(); string sec = "";
            try
            {
                foreach (var l in File.ReadAllLines(path).Select(x => x.Trim()).Where(x => !x.StartsWith("#")))
                    if (l.StartsWith("[") && l.EndsWith("]")) sec = l.Substring(1, l.Length - 2).Trim();
                    else if (l.Split(new[] { '=' }, 2) is var kv && kv.Length == 2)
                    {
                        var d = new ConfigDefinition(sec, kv[0].Trim());
                        if (entries.TryGetValue(d, out var e)) e.SetSerializedValue(kv[1].Trim()); else stored[d] = kv[1].Trim();
                    }
            }
            finally { quiet = false; }
        }
        public void Save()
        {
            var o = new List<string>(); string sec = null;
            if (owner != null) o.AddRange(new[] { $"## Settings file was created by plugin {owner.Name} v{owner.Version}", "## Plugin GUID: " + owner.GUID, "" });
            foreach (var (d, e, t) in entries.Select(p => (p.Key, p.Value, p.Value.GetSerializedValue())).Concat(stored.Select(p => (p.Key, (ConfigEntryBase)null, p.Value)))
                .OrderBy(x => x.Key.Section, StringComparer.Ordinal).ThenBy(x => x.Key.Key, StringComparer.Ordinal))
            {
                if (d.Section != sec) o.AddRange(new[] { $"[{sec = d.Section}]", "" });
                var s = e?.Description;
                if (s?.Description.Length > 0) o.Add("## " + s.Description.Replace("\n", "\n## "));
                if (e != null) o.AddRange(new[] { "# Setting type: " + e.SettingType.Name, "# Default value: " + ConfigEntryBase.Text(e.DefaultValue) });
                if (s?.AcceptableValues != null) o.Add(s.AcceptableValues.ToDescriptionString());
                o.AddRange(new[] { d.Key + " = " + t, "" });
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, o);
        }
    }
}
