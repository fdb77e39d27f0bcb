using System.Runtime.InteropServices;
using DotNetCommon.Utils.FileTransfer;
using ElriNex;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
	public partial class BackupListViewModel
	{
		/// <summary>Lists the backup tasks of the network devices (file-transfer service) beside the local ones.</summary>
		private void AddNetworkTasks()
		{
			try
			{
				IDSNetworkDeviceManager service = DotNetCommon.BaseAppCore.NetworkDeviceManager;
				if (service == null)
					return;
				foreach (TBackupTaskInfo task in FileTransferUtils.ParseBackupTasks(service.GetBackupTasks()))
					_rootItem.ListChildren.Add(new NetworkBackupItem(task) { Parent = _rootItem });
			}
			catch (COMException)
			{
				DevicesViewModel.ServiceStopped();
			}
		}
	}
}
