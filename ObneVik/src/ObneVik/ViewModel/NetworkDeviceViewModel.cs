using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;
using DotNetCommon;
using DotNetCommon.Structs;
using ElriNex;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;

namespace ObneVik.ViewModel
{
	/// <summary>
	/// One paired network device in the device list: its state as the service reports it, and the commands the list
	/// offers on it (open its files, rename, remove, favourite, create a backup task). Rename, remove and favourite
	/// are asked of the service; the list follows its answer (OnDeviceUpdated / OnDeviceRemoved).
	/// </summary>
	public class NetworkDeviceViewModel : NotifyPropertyChangedObject, IDisposable
	{
		private NetworkDevice _device;
		private bool _isOnline;

		public NetworkDeviceViewModel(TNetworkDevice device)
		{
			_device = new NetworkDevice
			{
				Id = device.bsId,
				Name = device.bsName,
				Ip = device.bsIp,
				Port = device.port,
				IsFavorite = device.bIsFavorite != 0,
				IsLiteInstalled = true
			};
			_isOnline = device.bIsOnline != 0;
			Type = device.type;
		}

		public NetworkDevice Device { get { return _device; } }

		/// <summary>The kind of device (FileTransfer.NetDeviceType as int).</summary>
		public int Type { get; private set; }

		/// <summary>A phone or tablet (Android, iOS), which a network backup task reads from.</summary>
		public bool IsMobileDevice
		{
			get { return Type == (int)FileTransfer.NetDeviceType.Android || Type == (int)FileTransfer.NetDeviceType.iOS; }
		}

		public string Name
		{
			get { return _device.Name; }
			set { _device.Name = value; OnPropertyChanged("Name"); OnPropertyChanged("Device"); }
		}

		public bool IsFavorite
		{
			get { return _device.IsFavorite; }
			set { _device.IsFavorite = value; OnPropertyChanged("IsFavorite"); OnPropertyChanged("Device"); }
		}

		public bool IsOnline
		{
			get { return _isOnline; }
			set { _isOnline = value; OnPropertyChanged("IsOnline"); }
		}

		private static bool CallService(Action<IDSNetworkDeviceManager> call)
		{
			try
			{
				call(BaseAppCore.NetworkDeviceManager);
				return true;
			}
			catch (COMException ex)
			{
				Trace.WriteLine("File-transfer service call failed: " + ex.Message);
				return false;
			}
		}

		/// <summary>Asks the service to rename the device; an empty or unchanged name asks nothing.</summary>
		public void Rename(string newName)
		{
			if (!string.IsNullOrWhiteSpace(newName) && newName != Name)
				CallService(s => s.UpdateDevice(_device.Id, newName, IsFavorite ? 1 : 0));
		}

		public void Remove()
		{
			CallService(s => s.RemoveDevice(_device.Id));
		}

		private RelayCommand _openFilesCommand;
		public ICommand OpenFilesCommand
		{
			get { return _openFilesCommand ?? (_openFilesCommand = new RelayCommand(() => EventAggregator.FireNetworkDevicePageChanged(Device), () => IsOnline)); }
		}

		private RelayCommand _favoriteCommand;
		public ICommand FavoriteCommand
		{
			get { return _favoriteCommand ?? (_favoriteCommand = new RelayCommand(() => CallService(s => s.UpdateDevice(_device.Id, Name, IsFavorite ? 0 : 1)))); }
		}

		private RelayCommand _removeCommand;
		public ICommand RemoveCommand
		{
			get { return _removeCommand ?? (_removeCommand = new RelayCommand(Remove)); }
		}

		private RelayCommand _renameCommand;
		public ICommand RenameCommand
		{
			get { return _renameCommand ?? (_renameCommand = new RelayCommand(() => NetworkDeviceDialogs.Rename(this))); }
		}

		private RelayCommand _createBackupTaskCommand;
		public ICommand CreateBackupTaskCommand
		{
			get { return _createBackupTaskCommand ?? (_createBackupTaskCommand = new RelayCommand(() => NetworkDeviceDialogs.CreateBackupTask(this))); }
		}

		/// <summary>The device view model holds nothing outside the list.</summary>
		public void Dispose()
		{
		}
	}
}
