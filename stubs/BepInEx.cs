// Stand-in for the BepInEx plugin loader, which runs only inside the game: a plugin is a
// MonoBehaviour with a config file whose values are kept in memory.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names the plug-in to the loader.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() { Config = new ConfigFile(); }

        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        /// <summary>One entry per section and key: a second bind hands back the first.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "." + key;
            object e;
            if (!_entries.TryGetValue(id, out e)) _entries[id] = e = new ConfigEntry<T>(defaultValue);
            return (ConfigEntry<T>)e;
        }
    }

    public sealed class ConfigEntry<T>
    {
        private T _value;

        internal ConfigEntry(T value) { _value = value; }

        public event EventHandler SettingChanged;

        /// <summary>Setting a different value raises SettingChanged.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                if (SettingChanged != null) SettingChanged(this, EventArgs.Empty);
            }
        }
    }
}
