/*
 * The interop struct filled by GetTaskParameters and GetTaskParametersByGuid: eight BSTR strings,
 * a start DateTime, enum and 64-bit values, and 4-byte int options, laid out sequentially with
 * 8-byte packing.
 */
using System;
using System.Runtime.InteropServices;

namespace ElriNex
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TBackupTaskParameters
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsGuid;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDestination;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDestinationParam;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSource;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSourceExceptions;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMailAgentGuid;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMailRecipient;
        /// <summary>
        /// DateTime is not passed as raw ticks: the marshaller converts it to an 8-byte OLE
        /// Automation DATE, which is a double that counts days.
        /// </summary>
        public DateTime startDate;
        public EBackupStartEventType startEventType;
        public EBackupEventType eventType;
        public Int64 periodMinutes;
        public EBackupTaskStatus status;
        public EBackupTaskChangingEvent lastStatus;
        public int backupProgress;
        public int bDeleteFilesOnSync;
        public int bAlwaysExecute;
        public int bOverrideFilesOnSync;
        public int bSendMailOnStart;
        public int bSendMailOnFinish;
        public int bSendMailOnFail;
        public ulong lastTryTimeBackup;
    };
}
