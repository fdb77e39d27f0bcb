using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using DotNetCommon.Utils;
using ElriNex;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Wizards.Base;
using BaseDSServiceApp = DotNetCommon.BaseAppCore;

namespace ObneVik.ViewModel.Wizards.Pages
{
	/// <summary>
	/// This PC's file-transfer settings (the "catch" settings page): the folder received files go to, the devices allowed
	/// to reach it with their permissions, and its shared folders. Each change is saved to the service at once.
	/// </summary>
	public class NetworkDeviceSettingsVM : DTWizardPageBaseVM
	{
		private TFTParameters _parameters;
		private AuthDevice _selectedDevice;

		public NetworkDeviceSettingsVM(DTWizardBase wizard) : base(wizard)
		{
			try
			{
				BaseDSServiceApp.networkDeviceManager.GetParameters(out _parameters);
			}
			catch (Exception ex) when (ex is COMException || BaseDSServiceApp.networkDeviceManager == null)
			{
				BaseDSServiceApp.OnServiceStopped();
			}
			AuthDevices = new ObservableCollection<AuthDevice>(AuthDevice.ParseList(_parameters.bsDevicesAuth));
			SharedFolders = new ObservableCollection<SharedFolder>(SharedFolder.ParseList(_parameters.bsSharedFolders));
		}

		public ObservableCollection<AuthDevice> AuthDevices { get; private set; }

		public ObservableCollection<SharedFolder> SharedFolders { get; private set; }

		/// <summary>The folder received files are stored in (the view checks it is no drive root nor a system folder).</summary>
		public string SavingFolder
		{
			get { return _parameters.bsStorage; }
			set
			{
				if (_parameters.bsStorage == value)
					return;
				_parameters.bsStorage = value;
				Save();
				OnPropertyChanged("SavingFolder");
			}
		}

		public AuthDevice SelectedDevice
		{
			get { return _selectedDevice; }
			set { _selectedDevice = value; OnPropertyChanged("SelectedDevice"); }
		}

		private RelayCommand _removeAuthDeviceCommand;
		/// <summary>The selected device is no longer allowed to reach this PC.</summary>
		public ICommand RemoveAuthDeviceCommand
		{
			get
			{
				return _removeAuthDeviceCommand ?? (_removeAuthDeviceCommand = new RelayCommand(() =>
				{
					AuthDevices.Remove(SelectedDevice);
					SelectedDevice = null;
					Save();
				}, () => SelectedDevice != null));
			}
		}

		/// <summary>Sets a device's permissions (what the permissions dialog answers) on the service.</summary>
		public void SetPermissions(AuthDevice device, FileTransfer.eAccessLevel browse, FileTransfer.eAccessLevel transfer)
		{
			device.BrowseAccessLevel = browse;
			device.TransferAccessLevel = transfer;
			try
			{
				BaseDSServiceApp.networkDeviceManager.UpdateAuthDevice(device.Id, (int)browse, (int)transfer);
			}
			catch (Exception ex) when (ex is COMException || BaseDSServiceApp.networkDeviceManager == null)
			{
				BaseDSServiceApp.OnServiceStopped();
			}
		}

		public void AddSharedFolder(SharedFolder folder)
		{
			if (folder == null || string.IsNullOrEmpty(folder.Path) || SharedFolders.Any(f => f.Path == folder.Path))
				return;
			SharedFolders.Add(folder);
			Save();
		}

		/// <summary>Writes the settings with the devices and shared folders as listed here.</summary>
		private void Save()
		{
			_parameters.bsDevicesAuth = AuthDevice.SaveList(AuthDevices);
			_parameters.bsSharedFolders = SharedFolder.SaveList(SharedFolders);
			try
			{
				BaseDSServiceApp.networkDeviceManager.SetParameters(_parameters);
			}
			catch (Exception ex) when (ex is COMException || BaseDSServiceApp.networkDeviceManager == null)
			{
				BaseDSServiceApp.OnServiceStopped();
			}
		}
	}
}
