/*
 * An interop struct for one device: BSTR id, name, path and label strings, an EDeviceType and a
 * TDeviceEmulationType value, 4-byte int options, and a bsPathXML string at the end.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TDevice
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsName;
        public EDeviceType edDeviceType;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDeviceType;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevicePath;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSource;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMountedFolder;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsVolumeName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMediaLabel;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsInterface;
        /// <summary>
        /// TDeviceEmulationType is int-based, so this field takes 4 bytes, and etNotDefine is
        /// stored as -1 with all bits set.
        /// </summary>
        public TDeviceEmulationType emulationType;
        public int bIsAdvancedDevice;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsAttachedId;
        public int bVirtualDevPriority;
        public int nDvdRegion;
        public int bAutoplayNotification;
        public int bIsWritable;
        public int bIsiSCSI;
        public int bWorkAfterEject;
        public int bIsCrypted;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPathXML;
    };
}
