using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// The options the preference pages switch, each a 0/1 value in the "Config" section of the
    /// settings store. AutoUpdate is the "CheckForUpdate" value the update check reads.
    /// </summary>
    public enum SettingsOption
    {
        UseTrayAgent,
        Autostart,
        AutoMount,
        AutoUpdate,
        AllowAnonymousReport,
        AddToIC,
        IsTransparencyEffects,
        ShellMount,
        ShellMountTC,
        ShellEditBurn,
        ShellDevices,
        ShellExtensionsChanged
    }

    /// <summary>
    /// The program's settings, all in the one store of RegistryHelper. The older calls name the
    /// section first (GetValue/SetValue/GetString/SetString), the newer ones the value first
    /// (GetBool/SetBool and the instance API of SettingsStore).
    /// </summary>
    public static class Settings
    {
        public const string GLOBAL = "Global";
        public const string CONFIG_CONNECTION = "Config\\Connection";
        public const string ActivationTypeKey = "ActivationType";
        public const string ServerAddressKey = "ServerAddress";
        public const string ServerPortKey = "ServerPort";
        public const string UseProxyKey = "UseProxy";
        public const string ProxyHostKey = "ProxyHost";
        public const string ProxyPortKey = "ProxyPort";
        public const string UseAuthTypeKey = "UseAuthType";
        public const string ProxyUserKey = "ProxyUser";
        public const string ProxyEncryptedPasswordKey = "ProxyEncryptedPassword";

        /// <summary>
        /// The key of the values stored encrypted (as UTF-16 text when passed on).
        /// </summary>
        public static readonly byte[] CRYPT_KEY = new Guid("5b0f6c1e-8d2a-4f3b-9e47-61c2d8a0f935").ToByteArray();

        public enum ProxyUsageType
        {
            NOT_USE
        }

        public enum AuthenticationType
        {
            NO_AUTH
        }

        private const string Config = "Config";
        private const string CustomFolders = "Config\\CustomFolders";

        private static string NameOf(SettingsOption option)
        {
            return option == SettingsOption.AutoUpdate ? "CheckForUpdate" : option.ToString();
        }

        public static bool GetBool(SettingsOption option, bool defaultValue = false)
        {
            return RegistryHelper.GetBool(Config, NameOf(option), defaultValue);
        }

        public static void SetBool(SettingsOption option, bool value)
        {
            RegistryHelper.SetValue(Config, NameOf(option), value);
        }

        public static bool GetBool(string name, string section, bool defaultValue)
        {
            return RegistryHelper.GetBool(section, name, defaultValue);
        }

        public static void SetBool(string name, string section, bool value)
        {
            RegistryHelper.SetValue(section, name, value);
        }

        public static int GetValue(string section, string name, int defaultValue)
        {
            return RegistryHelper.GetValue(section, name, defaultValue);
        }

        public static void SetValue(string section, string name, object value)
        {
            RegistryHelper.SetValue(section, name, value);
        }

        public static string GetString(string section, string name, string defaultValue)
        {
            return RegistryHelper.GetString(section, name, defaultValue);
        }

        public static void SetString(string section, string name, string value)
        {
            RegistryHelper.SetString(section, name, value);
        }

        /// <summary>
        /// Whether the custom folders of the preferences are in force. While they are not, the
        /// wizards keep the last folder used in the same values.
        /// </summary>
        public static bool IsCustomFoldersChecked
        {
            get { return RegistryHelper.GetBool(CustomFolders, "CustomFoldersEnabled", false); }
        }

        public static string DefaultImagesFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar; }
        }

        public static string ImagesCustomFolder
        {
            get { return RegistryHelper.GetString(CustomFolders, "Images", DefaultImagesFolder); }
        }

        public static string VHDCustomFolder
        {
            get { return RegistryHelper.GetString(CustomFolders, "VHD", DefaultImagesFolder); }
        }

        public static string TCCustomFolder
        {
            get { return RegistryHelper.GetString(CustomFolders, "TC", DefaultImagesFolder); }
        }

        public static string VirtualBurnerCustomFolder
        {
            get { return RegistryHelper.GetString(CustomFolders, "VirtualBurner", DefaultImagesFolder); }
        }
    }

    /// <summary>
    /// The settings object of BaseApp.settings: value name first, then section, over the same
    /// store as Settings and RegistryHelper. The "Global" forms use that store too (a machine-wide
    /// store would need administrator rights to write).
    /// </summary>
    public class SettingsStore
    {
        public int GetInt(string name, string section, int defaultValue)
        {
            return RegistryHelper.GetValue(section, name, defaultValue);
        }

        public void SetInt(string name, string section, int value)
        {
            RegistryHelper.SetValue(section, name, value);
        }

        public string GetString(string name, string section, string defaultValue = "")
        {
            return RegistryHelper.GetString(section, name, defaultValue);
        }

        public void SetString(string name, string section, string value)
        {
            RegistryHelper.SetString(section, name, value);
        }

        public int GetIntGlobal(string name, string section, int defaultValue)
        {
            return GetInt(name, section, defaultValue);
        }

        public void SetIntGlobal(string name, string section, int value)
        {
            SetInt(name, section, value);
        }

        public string GetStringGlobal(string name, string section, string defaultValue = "")
        {
            return GetString(name, section, defaultValue);
        }

        public void SetStringGlobal(string name, string section, string value)
        {
            SetString(name, section, value);
        }

        /// <summary>
        /// Stores the value AES-encrypted with the given key (random IV first, Base64 text).
        /// </summary>
        public void SetEncryptedString(string name, string section, string value, string key)
        {
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(value ?? string.Empty);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] stored = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(stored, 0);
                cipher.CopyTo(stored, aes.IV.Length);
                SetString(name, section, Convert.ToBase64String(stored));
            }
        }

        /// <summary>
        /// The default when nothing is stored or the stored text does not decrypt with the key.
        /// </summary>
        public string GetDecryptedString(string name, string section, string defaultValue, string key)
        {
            string stored = GetString(name, section, null);
            if (string.IsNullOrEmpty(stored))
                return defaultValue;
            try
            {
                byte[] data = Convert.FromBase64String(stored);
                using (Aes aes = CreateAes(key))
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            return aes;
        }
    }
}
