/*
 * An interop struct for one entry: four BSTR name and path strings, two 64-bit values Lmd and
 * Size, and an int IsFolder that is 4 bytes, like a BOOL.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TFSItem
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        [MarshalAs(UnmanagedType.BStr)]
        public string Path;
        [MarshalAs(UnmanagedType.BStr)]
        public string RelPathWithFileName;
        [MarshalAs(UnmanagedType.BStr)]
        public string FormattedPath;
        public ulong Lmd;
        public ulong Size;
        public int IsFolder;
    };
}
