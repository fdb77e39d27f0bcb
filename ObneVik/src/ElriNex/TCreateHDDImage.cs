/*
 * An interop struct that groups a file name, a 64-bit nImageSize, int options and algorithm ids,
 * an EHDDFSType value, and password, label, key file and SID strings, in declared order.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TCreateHDDImage
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsFileName;
        /// <summary>
        /// A long is 8 bytes aligned to 8, so on 64-bit it starts at offset 8, right after the
        /// bsFileName pointer.
        /// </summary>
        public long nImageSize;
        public int bDynamicSizeImage;
        public int bIsFixed;
        public int bCrypted;
        public int nHashAlgId;
        public int nCryptAlgId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPassword;
        public EHDDFSType formatFS;
        public int bQuickFormat;
        public int DriveBootRecord;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsLabel;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsKeyfiles;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSID;
    };
}
