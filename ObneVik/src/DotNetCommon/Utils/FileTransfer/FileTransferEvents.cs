/*
 * Declares the listener interfaces through which views receive the file-transfer service's
 * callbacks, each group added and removed through its own pair of methods on FileTransferHelper.
 * The helper keeps listeners per interface and forwards each service call to the matching method,
 * turning the service's int flags into bools on the way (nonzero is true). The three progress
 * interfaces go only to listeners added for the reported task, not to every listener.
 */
using ElriNex;

namespace DotNetCommon.Utils.FileTransfer
{
	/// <summary>Paired devices and discovery.</summary>
	public interface IFileTransferDeviceEvents
	{
		/// <summary>
		/// Raised to every listener added through AddDeviceHandler; the helper does not filter by
		/// device.
		/// </summary>
		void OnDeviceAdded(TNetworkDevice device);
		void OnDeviceFound(TNetworkDevice device);
		/// <summary>
		/// err is the service's code, passed unchanged; DTNetSrvDefines.TSD_ERROR_CODE lists codes
		/// for this call, such as 10061 for TSD_NET_CANT_CONNECT.
		/// </summary>
		void OnDeviceNotFound(int err);
		/// <summary>
		/// Only the id is given, so a listener has to find the device it holds by that id.
		/// </summary>
		void OnDeviceRemoved(string id);
		/// <summary>
		/// isFavorite and isOnline arrive from the service as ints, and any nonzero value gives
		/// true, so 2 gives true.
		/// </summary>
		void OnDeviceUpdated(string devID, string devName, bool isFavorite, bool isOnline);
	}

	public interface IFileTransferCategoriesEvents
	{
		void OnCategoriesRequestStarted(string devId);
		/// <summary>
		/// Each call carries a single category; the Finished call carries the device name and the
		/// error code.
		/// </summary>
		void OnCategoryFound(string devId, TFSCategory cat);
		void OnCategoriesRequestFinished(string devId, string devName, int err);
	}

	public interface IFileTransferThumbnailEvents
	{
		/// <summary>
		/// forFileUri ties the answer to the file it was asked for; err is the service's code,
		/// passed unchanged.
		/// </summary>
		void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, int err);
	}

	/// <summary>Browsing a device's files and the file operations and transfers started from there.</summary>
	public interface IFileTransferBrowseEvents
	{
		void OnRequestContentStarted(string devID);
		void OnRequestContentFinished(string devID, TFSList list, int err);
		void OnRequestContentContinues(string devId, TFSList list, int err);
		void OnStartedBrowsingSmb(string devId, string devName);
		void OnFinishedBrowsingSmb(string devId, int err);
		void OnRemoveFilesStarted(string devId);
		void OnFileRemoved(string devId, int err, string path);
		void OnRemoveFilesFinished(string devId, int err);
		void OnMkDirStarted(string devId);
		void OnMkDirFinished(string devId, string parentPath, TFSItem newItem, int err);
		void OnRenameFileStarted(string devId);
		void OnRenameFileFinished(string devId, string oldPath, TFSItem newItem, int err);
		void OnDownloadTaskStarted(TTaskIdent id, string devName);
		/// <summary>
		/// Before any listener gets this call, the helper notes id.taskId for DownloadEndedAlready,
		/// so code that starts a download can learn of an end that came before its start call
		/// returned.
		/// </summary>
		void OnDownloadTaskFinished(TTaskIdent id, int err);
		void OnFileImported(string devId, string oldPath, TFSItem newItem, int err);
		void OnAddProgressPlaceholders(string devId, TPlaceholdersList list, int err);
		void OnWillBeSentToAnotherCategory(string devId);
		void OnPreparingSendingTask(TTaskIdent id, string devName);
		void OnSendingTaskStarted(TTaskIdent id, string devName, int fileCnt);
		/// <summary>
		/// repeat and isInitiator come from service ints, nonzero meaning true.
		/// </summary>
		void OnSendingTaskFinished(TTaskIdent id, int err, bool repeat, bool isInitiator);
		void OnReceivingTaskStarted(TTaskIdent id, string devName, int fileCnt);
		void OnReceivingTaskFinished(TTaskIdent id, int err);
		void OnNonGalleryFilesSend(TTaskIdent taskId, string devName, int fileCnt);
		void OnFileSendingStarted(TTaskIdent id, string path);
		void OnFileSendingFinished(TTaskIdent id, int err, int warn, TFSItem oldItem, TFSItem newItem);
		void OnFileReceivingStarted(TTaskIdent id, string path, string tmpPath);
		void OnFileReceivingFinished(TTaskIdent id, int err, int warn, string savedToPath, string formattedPath);
	}

	public interface IFileTransferDevicePermissionsEvents
	{
		/// <summary>
		/// Access levels are the service's ints, passed on without conversion.
		/// </summary>
		void OnAuthDeviceAdded(string devId, string devName, int browseAccessLevel, int transferAccessLevel);
		void OnAuthDeviceUpdated(string devId, string devName, int browseAccLevel, int transferAccLevel);
	}

	/// <summary>Progress of one task; listeners are added under its task id.</summary>
	public interface IFTTaskProgressEvents
	{
		/// <summary>
		/// Only listeners added under id.taskId get these calls, so a view watching task 7 never
		/// sees progress of task 8.
		/// </summary>
		void OnSendingTaskProgress(TTaskIdent id, TTaskProgressInfo progress);
		void OnReceivingTaskProgress(TTaskIdent id, TTaskProgressInfo progress);
	}

	/// <summary>Progress of the files of one task; listeners are added under its task id.</summary>
	public interface IFTFileProgressEvents
	{
		void OnFileSendingUpdateProgress(TTaskIdent id, string formattedPath, int value);
		void OnFileReceivingUpdateProgress(TTaskIdent id, string formattedPath, int value);
	}

	/// <summary>Progress of a file the view subscribed to (files on screen); listeners are added under its task id.</summary>
	public interface IFTFilePreciseProgressEvents
	{
		void OnFileSubscribedToProgress(TTaskIdent id, string formattedPath, int value);
	}

	/// <summary>Creating a backup task on a device (the backup wizard's source page).</summary>
	public interface IFileTransferBackupCreationEvents
	{
		void OnBackupCreationInitStarted(string devId);
		void OnBackupCreationInitFinished(string devId, string devName, int err);
		/// <summary>
		/// Categories come as one TFTCategoriesList with err beside it, unlike the
		/// one-call-per-category OnCategoryFound of browsing.
		/// </summary>
		void OnBackupCategoriesGot(string devId, TFTCategoriesList categories, int err);
		void OnBackupTaskCreationStarted(string devId, string devName);
		void OnBackupTaskCreationFinished(string devId, int err);
		void OnRequestFoldersStarted(string devId);
		void OnRequestFoldersFinished(string devId, TFSList folders, int err);
	}
}
