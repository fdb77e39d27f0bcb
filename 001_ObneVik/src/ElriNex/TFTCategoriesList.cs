using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Category list carried as a single BStr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TFTCategoriesList")]
    public struct TFTCategoriesList
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsCatList;
    };
}
