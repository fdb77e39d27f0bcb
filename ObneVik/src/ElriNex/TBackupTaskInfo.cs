/*
 * An interop struct for one backup task: it embeds TBackupTaskBaseInfo inline, followed by BSTR
 * strings, 64-bit time and counter values, status enums and 4-byte int options, all in declared
 * order.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TBackupTaskInfo
    {
        /// <summary>
        /// This struct is embedded by value, so its three BSTR pointers sit at the start of
        /// TBackupTaskInfo and take 24 bytes in a 64-bit process before bsName.
        /// </summary>
        public TBackupTaskBaseInfo baseInfo;

        [MarshalAs(UnmanagedType.BStr)]
        public string bsName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDestination;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSource;
        public ulong creationTime;
        public ulong every;
        public int days;
        public int dailyAt;
        public ulong lastSuccTimeBackup;
        public ulong lastTryTimeBackup;
        public EBackupTaskChangingEvent lastStatus;
        public int lastStatusErr;
        public EBackupTaskStatus currStatus;
        public int currPercentage;
        public int bDeleteOnSync;
        public int bOverrideOnSync;
        public int ifCharging;
        public int isDoNotResendWhenDeleted;
        public int isDoNotShowNotificationOnPc;
        public int isStartAfterSave;
        public int devType;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsConnDeviceInfo;
    };
}
