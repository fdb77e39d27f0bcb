/*
 * An interop struct that wraps a single BSTR string, bsCatList, for native calls.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TFTCategoriesList
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsCatList;
    };
}
