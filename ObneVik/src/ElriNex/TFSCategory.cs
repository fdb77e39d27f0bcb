/*
 * An interop struct of five BSTR strings (a path, a name, formatted and readable path forms, and
 * bsStructure), plus an int type placed between the last two.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TFSCategory
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPath;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsFormattedPath;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsReadablePath;
        public int type;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStructure;
    };
}
