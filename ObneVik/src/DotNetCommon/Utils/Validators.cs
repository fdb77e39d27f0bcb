using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JalraLia.NET.Common.Localization;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Input rules. The string forms answer null when the input is valid, else the error text (by
    /// the named string ids the program's dialogs use); the int forms answer 0 when valid, else the
    /// string id of the error.
    /// </summary>
    public static class Validators
    {
        private const string NeedServerName = "ST_NEED_TO_ENTER_SERVERNAME";
        private const string IncorrectPort = "ST_INCORRECT_SERVERPORT";
        private const string ValueCannotBeEmpty = "ST_TWAINVALUECANNOTBEEMPTY";
        private const string IncorrectPath = "DT40WP2_ERR_INCORRECT_PATH";

        private const int PathNotFoundId = 4650;          // the path to the image file could not be found
        private const int NoImageSelectedId = 8727;       // select an image file
        private const int FileSystemMismatchId = 8728;    // the parameters do not match the destination's file system
        private const int NotEnoughSpaceId = 8687;
        private const int LabelTooLongId = 8715;          // the volume label has more than 32 characters

        private const long Fat32MaxFileSize = 4L * 1024 * 1024 * 1024 - 1;
        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
        private static readonly Regex HostName = new Regex(
            @"^(?=.*[A-Za-z])[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$");

        public static string ValidateIP(string text)
        {
            string[] parts = (text ?? string.Empty).Split('.');
            bool valid = parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsDigit) && int.Parse(p) <= 255);
            return valid ? null : DTLocalization.GetString(NeedServerName);
        }

        public static string ValidateComputerName(string text)
        {
            return text != null && text.Length <= 255 && HostName.IsMatch(text) ? null : DTLocalization.GetString(NeedServerName);
        }

        public static string ValidateProxyHost(string text)
        {
            return ValidateComputerName(text) == null || ValidateIP(text) == null ? null : DTLocalization.GetString(NeedServerName);
        }

        public static string ValidateProxyPort(string text)
        {
            int port;
            return int.TryParse(text, out port) && port > 0 && port <= 65535 && text.All(char.IsDigit) ? null : DTLocalization.GetString(IncorrectPort);
        }

        public static string ValidateProxyUserName(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? DTLocalization.GetString(ValueCannotBeEmpty) : null;
        }

        public static string ValidateProxyPassword(string text)
        {
            return string.IsNullOrEmpty(text) ? DTLocalization.GetString(ValueCannotBeEmpty) : null;
        }

        public static string ValidateNumeric(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit) ? null : DTLocalization.GetString(ValueCannotBeEmpty);
        }

        public static string ValidateExistingDirectoryPath(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && Directory.Exists(path) ? null : DTLocalization.GetString(IncorrectPath);
        }

        /// <summary>
        /// A dropped item is taken as an image when it is an existing file.
        /// </summary>
        public static bool ValidateDragNDropImage(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool ValidateNameInIC(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(InvalidNameChars) < 0;
        }

        /// <summary>
        /// The destination folder of an image, trimmed; 0 when it exists.
        /// </summary>
        public static int ValidateImagePath(string path, out string validPath)
        {
            validPath = (path ?? string.Empty).Trim();
            return Directory.Exists(validPath) ? 0 : PathNotFoundId;
        }

        public static int ValidateExistingImagePath(string path)
        {
            string fullPath = path;
            return ValidateExistingImagePath(path, ref fullPath, false);
        }

        /// <summary>
        /// An image file that exists; its full path comes back in fullPath. The flag some callers
        /// pass selects nothing more here.
        /// </summary>
        public static int ValidateExistingImagePath(string path, ref string fullPath, bool option)
        {
            if (string.IsNullOrWhiteSpace(path))
                return NoImageSelectedId;
            if (!File.Exists(path.Trim()))
                return PathNotFoundId;
            fullPath = Path.GetFullPath(path.Trim());
            return 0;
        }

        /// <summary>
        /// The folder the new image goes to must exist.
        /// </summary>
        public static int ValidateDestinationImagePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return PathNotFoundId;
            string folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? 0 : PathNotFoundId;
        }

        public static int ValidateVHDLabel(string label)
        {
            return label != null && label.Length > 32 ? LabelTooLongId : 0;
        }

        /// <summary>
        /// An image file larger than FAT32 can hold may not go to a FAT32 drive.
        /// </summary>
        public static int ValidateFat32DestinationImageSize(string path, long size)
        {
            DriveInfo drive = DriveOf(path);
            return drive != null && size > Fat32MaxFileSize && string.Equals(drive.DriveFormat, "FAT32", StringComparison.OrdinalIgnoreCase)
                ? FileSystemMismatchId : 0;
        }

        public static int ValidateDestinationPartitionAvailiableSpace(string path, long size)
        {
            DriveInfo drive = DriveOf(path);
            return drive != null && drive.AvailableFreeSpace < size ? NotEnoughSpaceId : 0;
        }

        private static DriveInfo DriveOf(string path)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(path));
                DriveInfo drive = new DriveInfo(root);
                return drive.IsReady ? drive : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
