using JalraLia.NET.Common.Utils;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// The Explorer integration switches in the settings store. The extensions are wanted while any
    /// of the four switches (or the network-device one) is on; "registered" is the state the
    /// elevated registration last left in the store.
    /// </summary>
    public static class ShellUtils
    {
        private const string Config = "Config";
        private const string RegisteredValue = "ShellExtensionsRegistered";
        private const string CatchValue = "ShellCatch";

        private static readonly SettingsOption[] Switches =
            { SettingsOption.ShellMount, SettingsOption.ShellMountTC, SettingsOption.ShellEditBurn, SettingsOption.ShellDevices };

        public static bool IsShellExtensionsEnabled()
        {
            foreach (SettingsOption option in Switches)
            {
                if (Settings.GetBool(option))
                    return true;
            }
            return false;
        }

        public static bool IsCatchShellExtensionsEnabled()
        {
            return RegistryHelper.GetBool(Config, CatchValue, false);
        }

        public static bool IsShellExtensionsRegistered()
        {
            return RegistryHelper.GetBool(Config, RegisteredValue, false);
        }

        /// <summary>
        /// True when the wanted state differs from the registered one; shouldRegister then says
        /// which way to change it.
        /// </summary>
        public static bool IsShellExtensionsNeedChangeState(out bool shouldRegister)
        {
            shouldRegister = IsShellExtensionsEnabled() || IsCatchShellExtensionsEnabled();
            return shouldRegister != IsShellExtensionsRegistered();
        }

        public static bool IsShellExtensionsNeedCheckRegistration()
        {
            bool shouldRegister;
            return IsShellExtensionsNeedChangeState(out shouldRegister);
        }

        /// <summary>
        /// Switches every extension off (the integration feature is not activated).
        /// </summary>
        public static void DisableShellExtensionsRegistration()
        {
            foreach (SettingsOption option in Switches)
                Settings.SetBool(option, false);
            RegistryHelper.SetValue(Config, CatchValue, false);
        }

        /// <summary>
        /// Switches every extension on (the integration feature has just become active).
        /// </summary>
        public static void TurnOnShellExtensions()
        {
            foreach (SettingsOption option in Switches)
                Settings.SetBool(option, true);
        }
    }
}
