/*
 * An interop struct of five BSTR strings and two ints, port and showNamespace, with 8-byte
 * packing; on 64-bit the two ints share the 8 bytes at offset 16, before bsDevicesAuth.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TFTParameters
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStorage;
        public int port;
        public int showNamespace;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevicesAuth;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsInterface;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSharedFolders;
    };
}
