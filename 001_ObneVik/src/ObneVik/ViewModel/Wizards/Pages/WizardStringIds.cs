// The named string ids the wizard pages use. Their numbers in the language resource are not in the repository, so
// these declarations only give each name a distinct value: the text shown for them is the localization's plain answer
// for an id it does not hold, until the resource's numbers are known.
namespace ObneVik.ViewModel.Wizards.Pages
{
    public enum MessagesId
    {
        NONE, ADD_FILES, ADD_FILES_TO_MOUNT, ADD_FILES_TO_PROJECT, ALL_FILES, BURN_DATA, CLEAR_FILES, EDIT_AUDIO_IMAGE,
        EDIT_AUDIO_IMAGE_ADVANCED_OPTIONS, EMULATED_120_DISKETTE, EMULATED_144_DISKETTE, EMULATED_288_DISKETTE, EMULATED_HDD,
        FILE_BIGGER_THAN_2G, FILE_TOO_BIG, FILE_TOO_BIG_FOR_FAT32, FORMAT_WILL_ERASE, IMPORTING_FILES, NEW_FOLDER, PLEASE_WAIT,
        READ_IMPORTED_DEVICE, START_BURNING_WITH_REMOVE, START_MOUNTING_WITH_REMOVE, WANT_TO_DELETE_FILES,
        WRITE_PROTECTED_BOOTABLE_DISABLED, WRITE_PROTECTED_DATA, WRITE_PROTECTED_DISABLED
    }

    public enum Errors
    {
        HorusCreateTrueCrypt, HorusInputValueIsInvalid, HorusMaxLabelLength11, HorusMaxLabelLength32, HorusMustCheckFormatOption,
        HorusNext
    }

    /// <summary>NOERROR is the 0 that Validators answer for a valid value.</summary>
    public static class UID
    {
        public const int NOERROR = 0;
        public const int UID_0102_002 = 1, UID_0102_003 = 2, DT40WP2_ERR_INCORRECT_PATH = 3, DT40WP5_ERR_FAT32_MAX_LABEL = 4,
            DT40WP5_ERR_NTFS_MAX_LABEL = 5, DT40WP5_FREERAM_STRING = 6, DT40WP5_MIN_SIZE_ALERT = 7, DT40WP5_RAM_EXCEED = 8,
            DT40WP5_RAM_EXCEED2 = 9, DT40WP5_RAM_EXCEED3 = 10, DT40WP5_RAM_RECOMMEND = 11, DT40WP5_YOUAREUSING = 12,
            DT40WP7_SETUPSVHD_MSG_INFO_INUSE = 13, DT40WP7_SETUPSVHD_WARNING1 = 14;
    }
}
