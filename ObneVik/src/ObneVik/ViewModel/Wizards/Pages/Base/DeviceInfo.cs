using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using static DotNetCommon.BaseAppCore;

namespace ObneVik.ViewModel.Wizards.Pages.Base
{
	/// <summary>
	/// A page that works on a disc device: the device list (writers only in burn mode), the chosen device with its disc
	/// (type, size, used and free space), the speeds it offers, and the finalize / verify choices. The device chosen
	/// last (GuiNamespace/CurrentDevice, saved by the wizards) is chosen again.
	/// </summary>
	public abstract class DeviceInfo : DeviceGraphicalInfo, IBurnSpeedSelectionModel, IPhysicalDeviceSelectionModel
	{
		public const long DVD_4448_MB_IN_BYTES = 4448L * 1024 * 1024;

		protected ObservableCollection<ViewModelItemIPhysicalDevice> physicalDevicesCollection;
		protected IPhysicalDevice prevDevice;
		protected bool bForceRefresh;
		private ViewModelItemIPhysicalDevice _currentPhysicalDevice;
		private readonly ObservableCollection<ViewModelItem<TSpeed>> _speedsCollection = new ObservableCollection<ViewModelItem<TSpeed>>();
		private ViewModelItem<TSpeed> _currentSpeed;
		private bool _finalize;
		private bool _verify;
		private string _currentDiscType = "";
		private ProjectContinuationMode _currentProjectContinuationMode;
		private ObservableCollection<ViewModelItem<DiscType>> _availableTargetDiscTypes;
		private ViewModelItem<DiscType> _imageTargetDiscType;
		private ViewModelItem<DiskFileSystemType> _currentFileSystem = new ViewModelItem<DiskFileSystemType>("ISO9660/Joliet", DiskFileSystemType.fsISO9660Joliet);

		protected DeviceInfo(DTWizardBase wizard, bool isBurnMode) : base(wizard, isBurnMode)
		{
			RefreshDevicesCommand = new RelayCommand(RefreshDevices);
		}

		public ICommand RefreshDevicesCommand { get; private set; }

		public ObservableCollection<ViewModelItemIPhysicalDevice> PhysicalDevices
		{
			get
			{
				if (physicalDevicesCollection == null)
				{
					RefreshDevices();
				}
				return physicalDevicesCollection;
			}
		}

		public virtual ViewModelItemIPhysicalDevice CurrentPhysicalDevice
		{
			get { return _currentPhysicalDevice; }
			set
			{
				_currentPhysicalDevice = value;
				OnPropertyChanged("CurrentPhysicalDevice");
				ReadDisc();
			}
		}

		public ObservableCollection<ViewModelItem<TSpeed>> SpeedsCollection => _speedsCollection;

		public ViewModelItem<TSpeed> CurrentSpeed
		{
			get { return _currentSpeed; }
			set
			{
				_currentSpeed = value;
				OnPropertyChanged("CurrentSpeed");
			}
		}

		public virtual bool IsSpeedEnabled => _speedsCollection.Count > 0;

		public bool Finalize
		{
			get { return _finalize; }
			set
			{
				_finalize = value;
				OnPropertyChanged("Finalize");
			}
		}

		public virtual bool FinalizeEnabled => IsBurnMode;

		public bool Verify
		{
			get { return _verify; }
			set
			{
				_verify = value;
				OnPropertyChanged("Verify");
			}
		}

		/// <summary>The disc's type as the engine names it, or the page's note when there is no usable disc.</summary>
		public string CurrentDiscType
		{
			get { return _currentDiscType; }
			set
			{
				_currentDiscType = value;
				OnPropertyChanged("CurrentDiscType");
				OnPropertyChanged("MediaTypeStr");
			}
		}

		public override string MediaTypeStr => _currentDiscType;

		public ProjectContinuationMode CurrentProjectContinuationMode
		{
			get { return _currentProjectContinuationMode; }
			set
			{
				_currentProjectContinuationMode = value;
				OnPropertyChanged("CurrentProjectContinuationMode");
			}
		}

		/// <summary>True when the project goes to a USB stick (the stick page is its linked parent).</summary>
		public bool IsUsbMode => LinkedParentVM is USBCollectionDeviceBaseVM;

		/// <summary>Called after the project tree changed (a data page sets it).</summary>
		public Action PostUpdateProjectTree;

		public ObservableCollection<ViewModelItem<DiscType>> AvailableTargetDiscTypes
		{
			get
			{
				if (_availableTargetDiscTypes == null)
				{
					_availableTargetDiscTypes = new ObservableCollection<ViewModelItem<DiscType>>();
					foreach (DiscType type in Enum.GetValues(typeof(DiscType)))
					{
						_availableTargetDiscTypes.Add(new ViewModelItem<DiscType>(type.ToString(), type));
					}
				}
				return _availableTargetDiscTypes;
			}
		}

		/// <summary>The disc an image project is sized for (the smallest its data fits on).</summary>
		public ViewModelItem<DiscType> ImageTargetDiscType
		{
			get { return _imageTargetDiscType ?? AvailableTargetDiscTypes[0]; }
			set
			{
				_imageTargetDiscType = value;
				OnPropertyChanged("ImageTargetDiscType");
			}
		}

		/// <summary>What each target disc holds, in DiscType order: a CD of 360,000 sectors, a DVD as the data pages size it,
		/// a dual-layer DVD and a BD of their standard sector counts.</summary>
		private static readonly long[] TargetDiscSizes = { 360000L * 2048, DVD_4448_MB_IN_BYTES, 4173824L * 2048, 12219392L * 2048 };

		/// <summary>The room of the disc an image project is sized for.</summary>
		public long ImageTargetDiscSize => TargetDiscSizes[(int)ImageTargetDiscType.Value];

		public ViewModelItem<DiskFileSystemType> CurrentFileSystem
		{
			get { return _currentFileSystem; }
			set
			{
				_currentFileSystem = value;
				OnPropertyChanged("CurrentFileSystem");
			}
		}

		/// <summary>Fills the device list from the engine and chooses the device chosen last (or the first).</summary>
		public void RefreshDevices()
		{
			if (physicalDevicesCollection == null)
			{
				physicalDevicesCollection = new ObservableCollection<ViewModelItemIPhysicalDevice>();
			}
			IDeviceManager deviceManager = daemonEngine.GetDeviceManager();
			deviceManager.RefreshDevices(bForceRefresh ? 1 : 0);
			bForceRefresh = false;
			physicalDevicesCollection.Clear();
			IPhysicalDeviceCollection devices = deviceManager.GetPhysicalDevices();
			for (int i = 0; i < devices.GetCount(); i++)
			{
				IPhysicalDevice device = devices.GetItem(i);
				if (!IsBurnMode || device.GetDeviceInfo(TypeVolumeProperties.vdpBasic).GetDeviceWriteFormats() != 0)
				{
					physicalDevicesCollection.Add(new ViewModelItemIPhysicalDevice(EngineHelper.GetPhysicalDeviceName(device), device));
				}
			}
			OnPropertyChanged("PhysicalDevices");
			int last = Settings.GetValue("GuiNamespace", "CurrentDevice", 0);
			CurrentPhysicalDevice = physicalDevicesCollection.Count == 0 ? null
				: physicalDevicesCollection[last >= 0 && last < physicalDevicesCollection.Count ? last : 0];
		}

		/// <summary>Reads the chosen device's disc: type, sizes and the speeds it can be written (or read) at.</summary>
		private void ReadDisc()
		{
			_speedsCollection.Clear();
			IPhysicalDevice device = _currentPhysicalDevice == null ? null : _currentPhysicalDevice.Value;
			if (device == null)
			{
				CurrentDiskType = DiskType.dtUNKNOWN;
				_freeSpace = _usedSpace = 0;
				_maxSpace = -1;
				CurrentDiscType = "";
			}
			else
			{
				IDeviceInfo info = device.GetDeviceInfo(TypeVolumeProperties.vdpFull);
				CurrentDiskType = info.GetDiskType();
				// The media's size is the data on the disc (as CopyDiscVM reads it); the disc holds that and its free space.
				_freeSpace = info.GetDiskFreespace();
				_usedSpace = info.GetMediaInfo().GetSize();
				_maxSpace = _usedSpace + _freeSpace;
				int readSpeeds = IsBurnMode ? 0 : 1;
				for (int i = 0; i < info.GetSupportedSpeedsCount(readSpeeds); i++)
				{
					TSpeed speed = info.GetSupportedSpeed(readSpeeds, i);
					_speedsCollection.Add(new ViewModelItem<TSpeed>(EngineHelper.GetSpeed(speed), speed));
				}
				CurrentDiscType = info.GetDiskTypeStr();
			}
			CurrentSpeed = _speedsCollection.Count > 0 ? _speedsCollection[0] : null;
			OnPropertyChanged("IsSpeedEnabled");
			OnPropertyChanged("FinalizeEnabled");
			OnCurrentDiscTypeChanged();
			SetDiscInfoPanelStatus();
			RefreshDeviceGraphicalInfo();
		}

		public virtual void OnCurrentDiscTypeChanged()
		{
		}
	}
}
