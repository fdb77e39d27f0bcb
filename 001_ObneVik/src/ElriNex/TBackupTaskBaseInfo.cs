using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Identity of a backup task plus its source and destination device IDs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TBackupTaskBaseInfo")]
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
