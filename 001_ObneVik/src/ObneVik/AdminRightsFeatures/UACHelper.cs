using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace ObneVik.AdminRightsFeatures
{
    public static class UACHelper
    {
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

        public static bool IsVistaOrHigher()
        {
            int OsVersion = Environment.OSVersion.Version.Major;
            return OsVersion >= 6;
        }

        public static bool IsUACTurnedOn()
        {
            object oValue = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Policies\System"
                , "EnableLUA"
                , true);
            bool bEnableLUA = (oValue == null || Convert.ToBoolean(oValue));
            return bEnableLUA;
        }
    }
}
