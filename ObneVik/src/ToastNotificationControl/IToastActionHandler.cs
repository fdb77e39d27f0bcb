using ElriNex;

namespace ToastNotificationControl
{
	/// <summary>What the buttons of the transfer notifications and of the transfer log ask the program to do.</summary>
	public interface IToastActionHandler
	{
		void ShowInFolderByPath(string path);
		void BrowseToFile(string path, bool openParentFolder = true);
		/// <summary>Answers a device's request: type 0 browse this PC, 1 send files to it; isSaveState keeps the answer.</summary>
		void AuthDevice(string devId, int type, bool isAuthorize, bool isSaveState);
		void CancelTask(TTaskIdent id);
		void CancelBackupTask(TBackupTaskBaseInfo info);
		void ResendTask(int taskId);
		void CancelResend(int taskId);
		void StopBrowsingMe(string devId);
		void BlockDevice(string devId);
	}
}
