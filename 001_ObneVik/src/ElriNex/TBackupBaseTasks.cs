using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Pack 8 and field order must match the native struct for marshaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TBackupBaseTasks")]
    public struct TBackupBaseTasks
    {
        /// <summary>
        /// Task list carried as one BStr.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string bsTasks;
    };
}
