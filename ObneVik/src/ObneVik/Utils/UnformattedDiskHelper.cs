using System;
using System.Management;

namespace ObneVik.Utils
{
    /// <summary>The size of a volume Windows cannot read (not formatted), from WMI.</summary>
    public static class UnformattedDiskHelper
    {
        /// <summary>The capacity in bytes of the volume with the letter; 0 when WMI does not know it.</summary>
        public static long GetUnformattedDeviceTotalSize(char letter)
        {
            string query = "SELECT Capacity FROM Win32_Volume WHERE DriveLetter='" + char.ToUpperInvariant(letter) + ":'";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject volume in searcher.Get())
                {
                    return Convert.ToInt64(volume["Capacity"] ?? 0L);
                }
            }
            return 0;
        }
    }
}
