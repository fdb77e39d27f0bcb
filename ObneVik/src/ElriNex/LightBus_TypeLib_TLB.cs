/*
 * Integer enumerations for backup triggers, backup start modes, task progress and outcome events,
 * task status, device kinds, file-system kinds, file-transfer service errors and status, and
 * post-download actions. Every member has an explicit value, so the numbers stay fixed wherever
 * the values are stored or passed as plain ints.
 */
namespace ElriNex
{
    using System.Runtime.InteropServices;

	#pragma warning disable 1591

	/// <summary>
	/// Each value is a separate bit (1, 2, 4, 8), so kinds can be combined bitwise; for example,
	/// shutdown together with logout gives 5.
	/// </summary>
	public enum EBackupEventType
	{
		ebetShutdown = 0x00000001,
		ebetSleep = 0x00000002,
		ebetLogout = 0x00000004,
		ebetHypernate = 0x00000008,
	}

	public enum EBackupStartEventType
	{
		eseTimePeriod = 0x00000000,
		eseEvent      = 0x00000001,
		eseNever      = 0x00000002,
		eseIdle       = 0x00000003,
	}

	/// <summary>
	/// Progress codes run from 1 to 6, while the failure and cancel outcomes occupy 0x64 (100)
	/// through 0x6A (106), keeping them in their own numeric range.
	/// </summary>
	public enum EBackupTaskChangingEvent
	{
		ebcStarted                  = 0x00000001,
		ebcSuccessFinish            = 0x00000002,
		ebcPercentChanges           = 0x00000003,
		ebcOtherStatus              = 0x00000004,
		ebcSuccessWithWarn          = 0x00000005,
		ebcNeverFinished            = 0x00000006,
		ebcFailedCantMount          = 0x00000064,
		ebcFailedSourceUnreachable  = 0x00000065,
		ebcFailedDestinationUnreachable = 0x00000066 ,
		ebcFailedNoFreeSpace        = 0x00000067,
		ebcFailedBackupProcess      = 0x00000068,
		ebcFailedInvalidPassword    = 0x00000069,
		ebcCanceled                 = 0x0000006A,
	}

	public enum EBackupTaskStatus
	{
		ebtsStopped           = 0x00000000,
		ebtsWaiting           = 0x00000001,
		ebtsProcessing        = 0x00000002,
		ebtsIdle              = 0x00000003,
		ebtsWaitingForRemote  = 0x00000004,
	}

	public enum EDeviceType
	{
		/// <summary>
		/// The undefined kind is -1, below every real device kind, which start at 0.
		/// </summary>
		enNotDefined = unchecked((int)-1),
		enODD        = 0x00000000,
		enHDD        = 0x00000001,
		enUSB        = 0x00000002,
		enOther      = 0x00000003,
	}

	public enum EFTError
	{
		FT_SUCCESS        = 0x00000000,
		FT_SET_DIR_ERR    = 0x00000001,
		FT_PORT_IN_USE    = 0x00000002,
	}

	public enum EFTServiceStatus
	{
		efsStarted      = 0x00000000,
		efsStopped      = 0x00000001,
		efsFailedInit   = 0x00000002,
	}

	public enum EHDDFSType
	{
		enNone    = 0x00000000,
		enNTFS    = 0x00000001,
		enexFAT   = 0x00000002,
		enFAT     = 0x00000003,
	}

	public enum EPostDownloadAction
	{
		epdaNone              = 0x00000000,
		epdaOpenPartial       = 0x00000001,
		epdaOpenFull          = 0x00000002,
	}

	#pragma warning restore 1591
}
