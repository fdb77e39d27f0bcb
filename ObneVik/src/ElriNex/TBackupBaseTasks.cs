/*
 * A struct that holds one BSTR string, bsTasks, and is laid out for native interop.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TBackupBaseTasks
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsTasks;
    };
}
