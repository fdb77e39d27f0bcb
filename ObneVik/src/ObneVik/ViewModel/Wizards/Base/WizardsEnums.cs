/*
 * Defines the project kinds the wizards work with and the catalog groups that wizards belong to;
 * both enums take implicit values counting up from zero in declaration order.
 */
namespace ObneVik.ViewModel.Wizards.Base {
	/// <summary>
	/// No member has an explicit value, so inserting or reordering a member shifts the number of
	/// every member after it; for example, AddNetworkDevice is 21 because it follows the twenty-one
	/// members from BurnImage = 0 to VirtualProject = 20.
	/// </summary>
	public enum ProjectType {
		BurnImage,
		GrabImage,
		CopyDisc,
		EraseDisc,
		CreateVHD,
		ConvertImage,
		BurnData,
		WriteProtectedData,
		BurnAudio,
		AdvancedMount,
		CreateRAMDisc,
		WriteImageUSB,
		CreateTrueCryptImage,
		WritableROM,
		CreateDataImage,
		CreateAudioImage,
		EditDataImage,
		EditAudioImage,
		ScanThisPC,
		AddDrive,
		VirtualProject,
		AddNetworkDevice, AddTrueCryptWizard, AddVHDImageWizard, AddWriteableOverlayWizard, BackupTask,
		BootDiskVirtualizationWizard, BootableUSB, BurnAudioWizard, BurnImageWizard, BurnUserDataWizard,
		ConvertDiskImage, ConvertImageWizard, CopyDiskWizard, CreateAudioImageWizard, CreateAudioLockWizard,
		CreateBootableUSBWizard, CreateDataImageWizard, CreateDataLockWizard, CreateTaskFromExistWizard, DT9_DSK,
		Desktop, DriveCreate, EraseDiscWizard, GrabCreateBootableUSBWizard, GrabDiskWizard, IndexImageWizard,
		JUKEBOX, LIVE, LockUSBDiskWizard, MountImage, MountImageWizard, MountVHDImageWizard, NetDevices,
		NewISOFromDisc, NewVHDX, PreferencesConfirmationWizard, PreferencesConfirms, PreferencesConnectionWizard,
		PreferencesCusFolders, PreferencesGeneral, PreferencesGeneralWizard, PreferencesHookWizard,
		PreferencesIntegration, PreferencesProxy, PreferencesServerWizard, PreferencesSystemWizard,
		PreferencesTaskWizard, RestoreDrive, RestoreTasksWizard, VHDConvertProject, VHDConverter, VHDXConverter,
		iSCSICreate, iSCSIDelete, pjtAdvancedISOMountWizard, pjtAdvancedVHDMountWizard, pjtBackupWizard,
		pjtEditImageWizard, pjtNetworkJobBiz
	}

	// The host lists its catalogs in this order and indexes them by (int)type: keep
	// MainPage..USB first and in this order.
	public enum WizardCatalogType {
		/// <summary>
		/// MainPage is 0 and USB is 6, so the seven leading catalogs take indices 0 through 6.
		/// </summary>
		MainPage,
		Drives,
		Settings,
		ImageEditor,
		Burn,
		VHD,
		USB,
		Virtual,
		/// <summary>
		/// WizardUndefined is 8; adding a member anywhere above it shifts this value and every
		/// value below it.
		/// </summary>
		WizardUndefined,
		Imaging,
		BurnDisc,
		AppSettings,
		OTHER
	}
}
