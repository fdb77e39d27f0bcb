/*
 * Wraps a System.IO.DriveInfo and exposes its properties, with fallbacks while the drive is not
 * ready. The three public NotReady fields stand in for the space figures, "RAW" stands in for the
 * format, and "Unformatted" stands in for the label. Name, drive type, root directory and the
 * derived drive letter pass straight through to DriveInfo. Id, DeviceName and FriendlyName are
 * plain settable values that do not come from the drive.
 */
#region Using Directives

using System.IO;

#endregion

namespace ObneVik.Utils.Droid2Go
{
    public class USBDevice
    {
        /// <summary>
        /// These are the figures returned by AvailableFreeSpace, TotalFreeSpace and TotalSize while
        /// IsReady is false. They stay 0 unless a caller assigns them.
        /// </summary>
        public long NotReadyAvailableFreeSpace;
        public long NotReadyTotalFreeSpace;
        public long NotReadyTotalSize;

        protected internal readonly DriveInfo DriveInfo;

        public long AvailableFreeSpace
        {
            get
            {
                return DriveInfo.IsReady ? DriveInfo.AvailableFreeSpace : NotReadyAvailableFreeSpace;
            }
        }

        public string DriveFormat
        {
            get
            {
                return DriveInfo.IsReady ? DriveInfo.DriveFormat : "RAW";
            }
        }

        public DriveType DriveType
        {
            get { return DriveInfo.DriveType; }
        }

        public bool IsReady
        {
            get { return DriveInfo.IsReady; }
        }

        public string Name
        {
            get { return DriveInfo.Name; }
        }

        public DirectoryInfo RootDirectory
        {
            get { return DriveInfo.RootDirectory; }
        }

        public long TotalFreeSpace
        {
            get { return DriveInfo.IsReady ? DriveInfo.TotalFreeSpace : NotReadyTotalFreeSpace; }
        }

        public long TotalSize
        {
            get { return DriveInfo.IsReady ? DriveInfo.TotalSize : NotReadyTotalSize; }
        }

        public string VolumeLabel
        {
            get { return DriveInfo.IsReady ? DriveInfo.VolumeLabel : "Unformatted"; }
        }

        /// <summary>
        /// Takes the first character of the root path, so a root of E:\ yields 'E'.
        /// </summary>
        public char Letter { get { return RootDirectory.FullName[0]; } }

        public string Id { get; set; }
        public string DeviceName { get; set; }
        public string FriendlyName { get; set; }

        public USBDevice(DriveInfo driveInfo)
        {
            DeviceName = null;
            Id = null;
            DriveInfo = driveInfo;
        }

        public override string ToString()
        {
            return Name;
        }


    }
}
