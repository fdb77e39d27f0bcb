using System;
using Microsoft.Win32;

namespace JalraLia.NET.Common.Utils
{
    /// <summary>
    /// The program's settings store: values under HKCU\Software\&lt;program key&gt;\&lt;key&gt;. Settings and
    /// BaseApp.settings read and write through here, so every API sees the same values. On Mono the
    /// registry is its file-backed emulation under the user's profile.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The program's key; ISCSIItem removes the iSCSI credentials under it itself.
        /// </summary>
        public const string ProgramKey = @"Software\JalraLia\ObneVik";

        private static RegistryKey Open(string key, bool writable)
        {
            string path = ProgramKey + "\\" + key;
            return writable ? Registry.CurrentUser.CreateSubKey(path) : Registry.CurrentUser.OpenSubKey(path);
        }

        private static object Read(string key, string name)
        {
            using (RegistryKey regKey = Open(key, false))
                return regKey?.GetValue(name);
        }

        public static T GetValue<T>(string key, string name, T defaultValue)
        {
            object value = Read(key, name);
            if (value == null)
                return defaultValue;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static string GetString(string key, string name, string defaultValue)
        {
            return Read(key, name)?.ToString() ?? defaultValue;
        }

        public static bool GetBool(string key, string name, bool defaultValue)
        {
            return GetValue(key, name, defaultValue ? 1 : 0) != 0;
        }

        public static bool ValueExists(string key, string name)
        {
            return Read(key, name) != null;
        }

        public static void SetString(string key, string name, string value)
        {
            using (RegistryKey regKey = Open(key, true))
                regKey.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        /// <summary>
        /// Strings are stored as text; flags, enums and numbers as numbers (bool as 0/1).
        /// </summary>
        public static void SetValue(string key, string name, object value)
        {
            if (value is string text)
            {
                SetString(key, name, text);
                return;
            }
            long number = value is bool flag ? (flag ? 1 : 0) : Convert.ToInt64(value);
            using (RegistryKey regKey = Open(key, true))
            {
                if (number >= int.MinValue && number <= int.MaxValue)
                    regKey.SetValue(name, (int)number, RegistryValueKind.DWord);
                else
                    regKey.SetValue(name, number, RegistryValueKind.QWord);
            }
        }

        public static void DeleteKey(string key)
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProgramKey + "\\" + key, false);
        }

        public static bool KeyExists(string key, string subKeyName)
        {
            using (RegistryKey regKey = Open(key + "\\" + subKeyName, false))
                return regKey != null;
        }
    }
}
