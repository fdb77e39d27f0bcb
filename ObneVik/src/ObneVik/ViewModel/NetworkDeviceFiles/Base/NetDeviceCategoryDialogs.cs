using System.Windows;
using JalraLia.NET.Common.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.NetworkDevices.Base;

namespace ObneVik.ViewModel.NetworkDeviceFiles.Base
{
	/// <summary>
	/// The windows a category's commands open (the WPF half of NetDeviceCategory, kept apart so the category itself
	/// also lives without a screen). Cancel closes only the dialog: nothing is asked of the service.
	/// </summary>
	public static class NetDeviceCategoryDialogs
	{
		/// <summary>The name typed into the dialog, or null when it was cancelled.</summary>
		private static string AskName(NetDeviceCategory category, NetDeviceCreateFolderDialog dialog)
		{
			dialog.Owner = Application.Current?.MainWindow;
			category.OpenedDialogs.Add(dialog);
			dialog.ShowDialog();
			category.OpenedDialogs.Remove(dialog);
			return dialog.WindowResult == MessageBoxResult.OK ? dialog.NewName : null;
		}

		public static void CreateFolder(NetDeviceCategory category)
		{
			category.CreateFolder(AskName(category, new NetDeviceCreateFolderDialog()));
		}

		public static void Rename(NetDeviceCategory category, BaseNetDeviceFileVM file)
		{
			category.RenameFile(file, AskName(category, new NetDeviceRenameDialog { NewName = file.FileName }));
		}

		public static void DownloadToFolder(NetDeviceCategory category)
		{
			string folder = DSUtils.BrowseFolder(null);
			if (!string.IsNullOrEmpty(folder))
				category.Download(category.SelectedFiles, folder);
		}

		/// <summary>Files of this PC chosen in the open-file dialog (empty when cancelled).</summary>
		public static string[] ChooseFiles()
		{
			var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
			return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
		}

		public static void Close(object dialog)
		{
			(dialog as Window)?.Close();
		}
	}
}
