/*
 * An interop struct of two BSTR strings, bsParent and bsStructure, each marshalled as a pointer to
 * a length-prefixed string.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TFSList
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsParent;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStructure;
    };
}
