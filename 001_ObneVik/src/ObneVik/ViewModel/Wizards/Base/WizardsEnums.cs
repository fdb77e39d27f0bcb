namespace ObneVik.ViewModel.Wizards.Base {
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
		AddDrive
	}

	public enum WizardCatalogType {
		Imaging,
		VHD,
		BurnDisc,
		USB,
		AppSettings,
		OTHER
	}
}
