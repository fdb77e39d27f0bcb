/*
 * Holds the user's list of scan locations and expands it into concrete folder paths. An entry is a
 * real folder, the system drive root, or a logical "all fixed drives" entry whose Path is only
 * display text built by ResetToDefault. FormRealList resolves each kind and, when system folders
 * are excluded, puts in their place the known folders gathered at construction. It can then drop
 * paths that lie inside other listed paths.
 */
namespace ObneVik.ViewModel.Wizards.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using JalraLia.NET.Common.Localization;

    public class ScanFolderList : ObservableCollection<ScanFolder>
    {
        /// <summary>
        /// Root of the Windows folder, for example "C:\"; IsSystem compares entries against this
        /// exact string.
        /// </summary>
        public static readonly ScanFolder SystemDrive = new ScanFolder(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)), false);
        private List<string> _defaultIncludedFolders;

        public ScanFolderList()
        {
            FillKnownSystemFolders();
        }

        public List<string> FormRealList(bool isIncludeSystemFolders, bool isIncludeSubFolders)
        {
            var list = new List<string>();

            foreach (var myFolder in this)
            {
                if (myFolder.IsLogical)
                {
                    foreach (var drive in DriveInfo.GetDrives())
                    {
                        if (drive.DriveType == DriveType.Fixed)
                        {
                            // With system folders excluded, the system drive root is skipped here,
                            // and the known folders added after this loop take its place.
                            if (drive.Name == SystemDrive.Path && !isIncludeSystemFolders)
                            {
                                continue;
                            }

                            list.Add(drive.Name);
                        }
                    }

                    if (!isIncludeSystemFolders)
                    {
                        list.AddRange(_defaultIncludedFolders);
                    }
                }
                else if (myFolder.IsSystem)
                {
                    if (isIncludeSystemFolders)
                    {
                        list.Add(myFolder.Path);
                    }
                    else
                    {
                        list.AddRange(_defaultIncludedFolders);
                    }
                }
                else
                {
                    list.Add(myFolder.Path);
                }
            }

            // Sorting groups paths that share a prefix; the pass below compares each candidate
            // only with the most recently kept path.
            if (isIncludeSubFolders)
            {
                list.Sort();
                var newList = new List<string>(list);
                int j = 0;
                // j counts removals, so i - j indexes the last kept entry in newList and i + 1 - j
                // the next candidate; with sorted C:\, C:\Users, D:\Data, i=0 removes C:\Users
                // (j=1), and at i=1 the pass compares C:\ with D:\Data and keeps D:\Data.
                for (int i = 0; i < list.Count - 1; i++)
                {
                    string firstFolder = newList[i - j].ToLowerInvariant();
                    string secondFolder = newList[i + 1 - j].ToLowerInvariant();

                    // The trailing separator stops sibling prefixes from matching, so c:\data\
                    // does not swallow c:\data2\.
                    if (firstFolder.Last() != '\\')
                    {
                        firstFolder += '\\';
                    }

                    if (secondFolder.Last() != '\\')
                    {
                        secondFolder += '\\';
                    }

                    if (Path.GetFullPath(secondFolder).StartsWith(Path.GetFullPath(firstFolder)))
                    {
                        newList.RemoveAt(i + 1 - j);
                        j++;
                    }
                }

                list = newList;
            }

            return list;
        }

        public void ResetToDefault()
        {
            Clear();
            AddDefaultFoldersToList();
        }

        private void AddDefaultFoldersToList()
        {
            // Builds text such as the localized label followed by " (C: D: )", listing each fixed
            // drive root without its backslash; the entry is flagged logical so that FormRealList
            // expands it to the real drives.
            var description = DTLocalization.GetString(9043);
            description += " (";
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    description += drive.Name.Trim('\\') + " ";
                }
            }

            description += ")";

            Add(new ScanFolder(description, true));
        }

        private void FillKnownSystemFolders()
        {
            _defaultIncludedFolders = new List<string>();

            var knownFolders = KnownFolders._knownFolderGuids;
            // Each known folder is looked up separately; a lookup that throws or returns an empty
            // path is skipped, so one missing folder does not stop the rest.
            foreach (Environment.SpecialFolder folder in knownFolders)
            {
                try
                {
                    var path = KnownFolders.GetPath(folder);
                    if (path.Count() > 0)
                    {
                        _defaultIncludedFolders.Add(path);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public class ScanFolder : IComparable<ScanFolder>
    {
        public string Path { get; set; }

        public bool IsLogical { get; set; }

        public bool IsSystem
        {
            // Exact, case-sensitive comparison with the system drive root, so "c:\" does not count
            // as the system drive "C:\".
            get { return Path == ScanFolderList.SystemDrive.Path; }
        }

        public ScanFolder(string path, bool logicalEntry = false)
        {
            Path = path;
            IsLogical = logicalEntry;
        }

        /// <summary>
        /// Equality uses Path only, and GetHashCode uses Path only as well, so equal objects hash
        /// the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var scanFolder = (ScanFolder)obj;
            return Path == scanFolder.Path;
        }

        public override int GetHashCode()
        {
            return Path != null ? Path.GetHashCode() : 0;
        }

        public int CompareTo(ScanFolder obj)
        {
            // Ordinal comparison, so differences in case change the order.
            return string.Compare(Path, obj.Path, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
