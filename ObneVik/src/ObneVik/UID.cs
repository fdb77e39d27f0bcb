namespace ObneVik
{
	/// <summary>
	/// Named string ids of the program's language resource. Their numbers are not in the repo, so they are looked up by
	/// name (Localization/DTLocalization.GetString(Enum), Localizable.TranslationName), never by their value.
	/// NOERROR alone is a number: the 0 that Validators answer for a valid value.
	/// </summary>
	public enum UID
	{
		NOERROR = 0,
		IDS_PROVIDING_CONNECTION_FAILURE,
		IDS_DTNETSERVICE_NOT_FOUND,
		IDS_ERROR_DTNETSERVICE_CORRUPTION_PLEASE_REINSTALL_APPLICATION,
		UID_0102_002, UID_0102_003, DT40WP2_ERR_INCORRECT_PATH, DT40WP5_ERR_FAT32_MAX_LABEL, DT40WP5_ERR_NTFS_MAX_LABEL,
		DT40WP5_FREERAM_STRING, DT40WP5_MIN_SIZE_ALERT, DT40WP5_RAM_EXCEED, DT40WP5_RAM_EXCEED2, DT40WP5_RAM_EXCEED3,
		DT40WP5_RAM_RECOMMEND, DT40WP5_YOUAREUSING, DT40WP7_SETUPSVHD_MSG_INFO_INUSE, DT40WP7_SETUPSVHD_WARNING1
	}
}
