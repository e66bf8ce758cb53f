using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace USharpShared.SettingsManager
{
    /// <summary>
    /// Settings of the whole suite, kept in one file (LocalApplicationData/USharpShared/settings.xml)
    /// so that every program reads what the others wrote. A key that is not stored gives the
    /// program's own setting of that name (InitializeAppSettings), else the caller's default;
    /// a missing string reads as "".
    /// </summary>
    public class AppSettingsManager
    {
        private readonly string mFile;
        private ApplicationSettingsBase mAppSettings;
        private readonly object mLock = new object();

        public AppSettingsManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "USharpShared", "settings.xml"))
        {
        }

        public AppSettingsManager(string file)
        {
            mFile = file;
        }

        public void InitializeAppSettings(ApplicationSettingsBase settings)
        {
            mAppSettings = settings;
        }

        public T GetAppSetting<T>(string key, T defaultValue = default(T))
        {
            string stored;
            if (load().TryGetValue(key, out stored))
            {
                try
                {
                    return typeof(T) == typeof(string) ? (T)(object)stored
                        : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(stored);
                }
                catch (Exception)
                {
                }
            }
            else if (mAppSettings != null && mAppSettings.Properties[key] != null && mAppSettings[key] is T)
            {
                return (T)mAppSettings[key];
            }

            if (defaultValue == null && typeof(T) == typeof(string))
                return (T)(object)"";
            return defaultValue;
        }

        public void SetAppSetting<T>(string key, T value)
        {
            lock (mLock)
            {
                Dictionary<string, string> settings = load();
                settings[key] = value == null ? "" : TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
                Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                new XElement("settings", settings.Select(s => new XElement("setting", new XAttribute("key", s.Key), s.Value))).Save(mFile);
            }
        }

        public string GetEncryptedAppSetting(string key)
        {
            return SharedUtils.StringCipher.ForkDecrypt(GetAppSetting<string>(key, ""));
        }

        public void SetEncryptedAppSetting(string key, string value)
        {
            SetAppSetting(key, SharedUtils.StringCipher.ForkEncrypt(value));
        }

        private Dictionary<string, string> load()
        {
            lock (mLock)
            {
                Dictionary<string, string> settings = new Dictionary<string, string>();
                if (File.Exists(mFile))
                {
                    foreach (XElement setting in XElement.Load(mFile).Elements("setting"))
                        settings[(string)setting.Attribute("key")] = setting.Value;
                }
                return settings;
            }
        }
    }
}
