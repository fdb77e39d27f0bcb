namespace FileTransfer
{
	/// <summary>
	/// The kind of a network device (TNetworkDevice.type, TBackupTaskInfo.devType). The callers name the phone kinds in
	/// two spellings; both name the same value.
	/// </summary>
	public enum NetDeviceType
	{
		ANDROID = 1,
		Android = ANDROID,
		IOS = 2,
		iOS = IOS,
		MAC = 3,
		PC = 4,
		DeviceEmulation = 5,
		DeviceImaging = 6,
		DeviceService = 7
	}

	/// <summary>
	/// The kind of a file category of a device (TFSCategory.type).
	/// </summary>
	public enum eFSCategory
	{
		Other = 0,
		Images = 1,
		Video = 2,
		Recycle = 3,
		CAT_MOBILE_INCOMING_DIR = 4,
		FSCategoryContacts = 5,
		FSCategoryBackupTask = 6,
		FSCategoryVPA = 7
	}

	/// <summary>
	/// A device's permission to browse this PC or to send files to it ("bal"/"tal" in TFTParameters.bsDevicesAuth).
	/// </summary>
	public enum eAccessLevel
	{
		alNone = 0,
		FT_ACCESS_LEVEL_TRUSTED = 1,
		FT_ACCESS_LEVEL_FORBIDDEN = 2,
		FT_ACCESS_LEVEL_REQUEST = 3
	}

	/// <summary>
	/// The errors the file-transfer service reports as int. The browse code and the backup code name them in two sets;
	/// a name of one set and its match in the other are the same value. Where a code is a Windows one it keeps its number
	/// (183 already exists, 1223 cancelled).
	/// </summary>
	public enum DTError
	{
		OK = 0,
		FT_SUCCESS = OK,
		REPEAT = 1,
		FT_OPERATION_CANCELLED = 1223,
		REMOVE_CANCELLED = FT_OPERATION_CANCELLED,
		RESOURCE_ALREADY_EXISTS = 183,
		CATEGORY_EMPTY = 4,
		BROWSE_DIR_EMPTY = 5,
		NETWORKOBJECT_NOT_FILE = 6,
		CATEGORIES_ARE_NOT_ALLOWED = 7,
		CATEGORIES_DISCONNECTED_SUDDENLY = 8,
		FT_NOT_ENOUGH_SPACE = 9,
		FT_NETWORK_DEVICE_IS_READONLY = 10,
		FT_READONLY_LOOP_FAILURE = 11,
		FT_OPERATION_DISABLED = 12,
		FT_AUTHORIZATION_OTHER = 13
	}
}

namespace DotNetCommon.Utils.FileTransfer
{
	public enum FileTransferFileType
	{
		Other,
		Image,
		Video
	}

	/// <summary>
	/// Pseudo task ids: operations that belong to no transfer task (browse, remove, rename) report under this one.
	/// </summary>
	public enum ProgressType
	{
		StandaloneOperationsStarted = -1
	}
}
