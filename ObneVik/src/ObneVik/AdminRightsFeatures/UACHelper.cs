/*
 * Static checks of the running Windows environment: whether the current user is in the
 * Administrator role, which Windows version is present, and whether UAC is enabled in the
 * registry. AdminOperationsDecider uses IsAdminRights to choose between in-process work and the
 * elevated helper.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace ObneVik.AdminRightsFeatures
{
    public static class UACHelper
    {
        /// <summary>
        /// IsInRole checks the current token, so with UAC on, an administrator whose process is not
        /// elevated normally gets false.
        /// </summary>
        public static bool IsAdminRights()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);
            
            if (hasAdministrativeRight)
                return true;
            else
                return false; 
        }

        /// <summary>
        /// Only the major version is compared: 6 and above counts.
        /// </summary>
        public static bool IsVistaOrHigher()
        {
            int OsVersion = Environment.OSVersion.Version.Major;
            return OsVersion >= 6;
        }

        public static bool IsWindows8OrHigher()
        {
            // Version comparison is component by component, so 6.2, 6.3 and 10.0 pass while 6.1
            // fails.
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
        }

        /// <summary>
        /// Windows reports 6.2 to programs without a manifest, so the registry's major version is read.
        /// </summary>
        public static bool IsWindows10OrHigher()
        {
            // A missing value gives null, the pattern test then fails, and the method returns
            // false.
            object major = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
            return Environment.OSVersion.Platform == PlatformID.Win32NT && major is int version && version >= 10;
        }

        public static bool IsUACTurnedOn()
        {
            object oValue = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Policies\System"
                , "EnableLUA"
                , true);
            // A missing value falls back to true and null also counts as enabled; a stored 0
            // converts to false.
            bool bEnableLUA = (oValue == null || Convert.ToBoolean(oValue));
            return bEnableLUA;
        }
    }
}
