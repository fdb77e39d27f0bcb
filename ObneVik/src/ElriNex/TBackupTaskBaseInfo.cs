/*
 * An interop struct of three BSTR strings, bsId, bsDestDevId and bsSourceDevId, each marshalled as
 * a pointer.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TBackupTaskBaseInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDestDevId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSourceDevId;
    };
}
