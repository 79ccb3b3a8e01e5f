// Stand-in for BepInEx, the loader of the plug-in: its plug-in attribute and base class, settings held
// in memory, and a log source that writes to the console.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        public ConfigFile Config { get; } = new();

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, object> _entries = new();

        // Binding a key again returns the entry that holds its current value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!_entries.TryGetValue(section + "." + key, out object entry))
            {
                entry = new ConfigEntry<T> { Value = defaultValue };
                _entries.Add(section + "." + key, entry);
            }

            return (ConfigEntry<T>)entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _sourceName;
        public ManualLogSource(string sourceName) => _sourceName = sourceName;
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
    }
}
