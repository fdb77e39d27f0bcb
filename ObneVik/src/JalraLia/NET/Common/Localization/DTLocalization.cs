using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JalraLia.NET.Common.Localization
{
    /// <summary>
    /// Strings by numeric id from the program's language resource: the string table of the native
    /// DTCommonRes.dll beside the program. Where the resource cannot be loaded (no such file, not
    /// Windows) or holds no string for an id, the id itself comes back as text.
    /// </summary>
    public static class DTLocalization
    {
        private const string ResourceFile = "DTCommonRes.dll";
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadString(IntPtr instance, uint id, StringBuilder buffer, int bufferMax);

        private static IntPtr _resource;
        private static bool _resourceTried;

        private static IntPtr Resource
        {
            get
            {
                if (!_resourceTried)
                {
                    _resourceTried = true;
                    try
                    {
                        _resource = LoadLibraryEx(ResourceFile, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
                    }
                    catch (Exception)
                    {
                        _resource = IntPtr.Zero;
                    }
                }
                return _resource;
            }
        }

        public static string GetString(uint id)
        {
            if (Resource != IntPtr.Zero)
            {
                var buffer = new StringBuilder(4096);
                if (LoadString(Resource, id, buffer, buffer.Capacity) > 0)
                    return buffer.ToString();
            }
            return id.ToString();
        }

        public static string GetString(int id)
        {
            return GetString((uint)id);
        }

        /// <summary>
        /// The resource holds one string an id, so the flag the callers pass selects nothing else.
        /// </summary>
        public static string GetString(int id, bool flag)
        {
            return GetString(id);
        }

        /// <summary>
        /// A string table holds numeric ids only, so a named id is answered with the name itself.
        /// </summary>
        public static string GetString(string id)
        {
            return id;
        }

        /// <summary>
        /// A named id (an enum member: msgID, StringID, ObneVik.UID, the wizards' MessagesId/Errors, the licence and dialog
        /// LocalizationStrings) has no number in the repo; it goes by its name, the way GetString(string) goes.
        /// </summary>
        public static string GetString(Enum id)
        {
            return GetString(id.ToString());
        }

        public enum msgID
        {
            Backup, ContinueFilesTransferInBackground, ErrorBackupNameExists_description, ErrorBackupNameExists_title,
            FilesHaveBeenTransferedAlready, Finish, NameCantBeEmpty, ObtainingFoldersFromNetworkDevice, PleaseNameThisTask,
            SelectAll, SelectingAll, Source, Sources, ViewFreeSpace, Warning, WarningWaitForAuthorization,
            WarningWaitForFoldersToBeLoaded, YouMayResumeFilesTransferProcessInSpy
        }

        public enum StringID
        {
            IDS_FIND_SERVERS_FINISHED, IDS_FIND_SERVERS_IN_PROGRESS
        }
    }
}
