// Stand-in for BepInEx, the mod loader that hosts the plug-in: only the members that BelsaTro calls,
// with a config file that is really written and read, and a log source that writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is dropped here, while BepInEx keeps it as the plug-in's version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public class PluginInfo
    {
        public string Location { get; set; }
    }

    // The folder that the host keeps config files in
    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // As the loader does: Info registered under the plug-in's GUID, a log source and a config file named after it
        protected BaseUnityPlugin()
        {
            var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = Chainloader.PluginInfos[plugin.GUID];
            Logger = new ManualLogSource(plugin.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, plugin.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName,10}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(string section, string key, T value)
        {
            Section = section;
            Key = key;
            Value = value;
        }

        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// Read-only here, while BepInEx lets a setting be changed through Value.
        /// </summary>
        public T Value { get; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> found = new Dictionary<string, string>(); // "[section]key" -> value read from the file
        private readonly Dictionary<string, List<string>> bound = new Dictionary<string, List<string>>(); // section -> lines written

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;

            string section = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text;
                }
                else if (!text.StartsWith("#") && equals > 0)
                {
                    found[section + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        // The value in the file under that section and key, else the default; the file then holds every entry bound
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key again adds a second line here, while BepInEx hands
            // back the entry it already has.
            T value = found.TryGetValue("[" + section + "]" + key, out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;

            if (!bound.ContainsKey(section))
            {
                bound[section] = new List<string>();
            }
            // Lower case, as the file keeps booleans ("true")
            bound[section].Add("## " + description + Environment.NewLine + key + " = " + Convert.ToString(value, CultureInfo.InvariantCulture).ToLowerInvariant());

            var lines = new List<string>();
            foreach (var pair in bound)
            {
                lines.Add("[" + pair.Key + "]");
                lines.AddRange(pair.Value);
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<T>(section, key, value);
        }
    }
}
