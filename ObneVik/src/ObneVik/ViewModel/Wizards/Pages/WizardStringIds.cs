// The named string ids the wizard pages use. Their numbers in the language resource are not in the repository, so they
// are looked up by name (Localization.GetString(Enum), Localizable.TranslationName), never by their value. The pages'
// UID names are in ObneVik.UID.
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
}
