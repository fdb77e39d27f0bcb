/*
 * A struct that holds one BSTR string, bsTasks, with the same layout as TBackupBaseTasks.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TBackupTasks
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsTasks;
    };
}
