using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace JalraLia.NET.Common.Utils
{
    public static class DSUtils
    {
        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// The engine's fixed-size UTF-16 buffers end at the first zero.
        /// </summary>
        public static string GetStringFromUshortArray(ushort[] array)
        {
            if (array == null)
                return string.Empty;
            return new string(array.TakeWhile(c => c != 0).Select(c => (char)c).ToArray());
        }

        public static void GoUrl(string url)
        {
            Process.Start(url)?.Dispose();
        }

        public static bool IsFileFolderNameValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(InvalidNameChars) < 0;
        }

        /// <summary>
        /// Asks for a folder, starting at the given one; the given one comes back on cancel.
        /// </summary>
        public static string BrowseFolder(string startFolder)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = startFolder })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : startFolder;
            }
        }

        /// <summary>
        /// The name itself when the list lacks it, else the name with the first free " (n)".
        /// </summary>
        public static string GetUniqueNameForList(List<string> names, string name)
        {
            string candidate = name;
            for (int i = 1; names.Contains(candidate, StringComparer.OrdinalIgnoreCase); i++)
                candidate = name + " (" + i + ")";
            return candidate;
        }

        public static bool CheckUserReadRights(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.EnumerateFileSystemEntries(path).FirstOrDefault();
                else
                    File.OpenRead(path).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
