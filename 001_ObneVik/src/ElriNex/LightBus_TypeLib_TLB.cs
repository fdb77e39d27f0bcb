namespace ElriNex
{
    using System.Runtime.InteropServices;

	#pragma warning disable 1591

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EBackupEventType")]
	public enum EBackupEventType
	{
		ebetShutdown = 0x00000001,
		ebetSleep = 0x00000002,
		ebetLogout = 0x00000004,
		ebetHypernate = 0x00000008,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EBackupStartEventType")]
	public enum EBackupStartEventType
	{
		eseTimePeriod = 0x00000000,
		eseEvent      = 0x00000001,
		eseNever      = 0x00000002,
		eseIdle       = 0x00000003,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EBackupTaskChangingEvent")]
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

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EBackupTaskStatus")]
	public enum EBackupTaskStatus
	{
		ebtsStopped           = 0x00000000,
		ebtsWaiting           = 0x00000001,
		ebtsProcessing        = 0x00000002,
		ebtsIdle              = 0x00000003,
		ebtsWaitingForRemote  = 0x00000004,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EDeviceType")]
	public enum EDeviceType
	{
		enNotDefined = unchecked((int)-1),
		enODD        = 0x00000000,
		enHDD        = 0x00000001,
		enUSB        = 0x00000002,
		enOther      = 0x00000003,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EFTError")]
	public enum EFTError
	{
		FT_SUCCESS        = 0x00000000,
		FT_SET_DIR_ERR    = 0x00000001,
		FT_PORT_IN_USE    = 0x00000002,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EFTServiceStatus")]
	public enum EFTServiceStatus
	{
		efsStarted      = 0x00000000,
		efsStopped      = 0x00000001,
		efsFailedInit   = 0x00000002,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EHDDFSType")]
	public enum EHDDFSType
	{
		enNone    = 0x00000000,
		enNTFS    = 0x00000001,
		enexFAT   = 0x00000002,
		enFAT     = 0x00000003,
	}

	[TypeIdentifier(@"7E6FA6B5-48E9-4941-935E-C0959D86BA9A", @"ElriNex.EPostDownloadAction")]
	public enum EPostDownloadAction
	{
		epdaNone              = 0x00000000,
		epdaOpenPartial       = 0x00000001,
		epdaOpenFull          = 0x00000002,
	}

	#pragma warning restore 1591
}
