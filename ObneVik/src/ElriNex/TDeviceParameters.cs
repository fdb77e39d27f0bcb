/*
 * An interop struct in which most values follow an int named bSet..., for example bSetDvdRegion
 * before nDvdRegion and bSetXML before bsPathXML; it also carries vendor, model and revision
 * strings.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TDeviceParameters
    {
        public int bSetDvdRegion;
        public int nDvdRegion;
        public int bSetLetter;
        /// <summary>
        /// An sbyte is one signed byte at offset 12, so 3 bytes of padding place bSetMountFolder at
        /// 16. A C# char must be narrowed to fit: (sbyte)'E' is 69, and codes above 127 do not fit.
        /// </summary>
        public sbyte cLetter;
        public int bSetMountFolder;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMountFolder;
        public int bSetAttachment;
        [MarshalAs(UnmanagedType.BStr)]
        public string sAttchedDeviceId;
        public int bVirtualDevicePriority;
        public int bSetMVR;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsVendor;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsModel;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsRevision;
        public int bSetAutoplay;
        public int bAutoplayNotification;
        public int bSetWorkAfterEject;
        public int bWorkAfterEject;
        public int bSetXML;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPathXML;
    };
}
