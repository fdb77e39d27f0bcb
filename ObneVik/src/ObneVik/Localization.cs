using System;
using JalraLia.NET.Common.Localization;

namespace ObneVik
{
    /// <summary>
    /// The older files' name for the program's strings; each id is looked up by DTLocalization.
    /// In namespace ObneVik every ObneVik.* file finds it before its using lines, so it does not
    /// clash with System.Windows.Localization in files that import System.Windows.
    /// </summary>
    public static class Localization
    {
        public static string GetString(int id)
        {
            return DTLocalization.GetString(id);
        }

        public static string GetString(int id, bool flag)
        {
            return DTLocalization.GetString(id, flag);
        }

        public static string GetString(uint id)
        {
            return DTLocalization.GetString(id);
        }

        public static string GetString(string id)
        {
            return DTLocalization.GetString(id);
        }

        public static string GetString(Enum id)
        {
            return DTLocalization.GetString(id);
        }
    }
}
