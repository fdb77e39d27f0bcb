using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Listing of a parent folder, with its contents in one structure string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TFSList")]
    public struct TFSList
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsParent;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStructure;
    };
}
