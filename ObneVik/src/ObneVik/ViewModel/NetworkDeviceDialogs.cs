using System.Windows;
using ObneVik.MainWindow;
using ObneVik.View.SecondaryWindows;

namespace ObneVik.ViewModel
{
	/// <summary>The windows NetworkDeviceViewModel's commands open (its WPF half).</summary>
	public static class NetworkDeviceDialogs
	{
		public static void Rename(NetworkDeviceViewModel device)
		{
			var dialog = new NetDeviceRenameDialog { NewName = device.Name, Owner = Application.Current?.MainWindow };
			dialog.ShowDialog();
			if (dialog.WindowResult == MessageBoxResult.OK)
				device.Rename(dialog.NewName);
		}

		/// <summary>The backup wizard for the device, through the wizard host (which checks the "catch" feature first).</summary>
		public static void CreateBackupTask(NetworkDeviceViewModel device)
		{
			DTLiteUltraMainWindowVM.Instance.HomeHost.Model.CreateNetworkBackupWizard(device.Device);
		}
	}
}
