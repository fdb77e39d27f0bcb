// Stand-in for the engine's bus service (dsBusService), its device manager (deviceManager) and backup manager: iSCSI
// targets, sessions, virtual devices and backup tasks kept in memory, image files written where the caller names them.
// Actions run on the calling thread and report to the handler they are given. Not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ElriNex;

namespace EngineStandIn
{
	public class BusServiceStandIn : IDSBusService, IDSDeviceManager, IDSBackupManager
	{
		private const int ErrorInvalidData = 13;
		private const int ErrorInvalidPassword = 86;
		private const int ErrorAlreadyExists = 183;
		private static readonly string[] CryptedExtensions = { ".tc", ".hc" };
		private static readonly string[] HddExtensions = { ".vhd", ".vmdk", ".vdi", ".tc", ".hc" };

		private readonly List<Target> _targets = new List<Target>();
		private readonly List<TiSCSISessionInfo> _sessions = new List<TiSCSISessionInfo>();
		private readonly List<TDevice> _devices = new List<TDevice>();
		private readonly List<TBackupTaskParameters> _tasks = new List<TBackupTaskParameters>();
		private readonly List<IDSDeviceManagerEvents> _deviceHandlers = new List<IDSDeviceManagerEvents>();
		private readonly List<IDSBackupManagerEvents> _backupHandlers = new List<IDSBackupManagerEvents>();
		private int _nextDevice;

		public class Target
		{
			public string Portal, Name, Login = "", Password = "";
			public int Port;
			public List<KeyValuePair<string, EDeviceType>> Luns = new List<KeyValuePair<string, EDeviceType>>();
		}

		/// <summary>Makes an iSCSI target reachable at portal:port; empty login and password mean no CHAP.</summary>
		public Target AddTarget(string portal, int port, string targetName, string chapLogin = "", string chapPassword = "")
		{
			var target = new Target { Portal = portal, Port = port, Name = targetName, Login = chapLogin, Password = chapPassword };
			_targets.Add(target);
			return target;
		}

		public IDSDeviceManager DeviceManager { get { return this; } }
		public IDSBackupManager BackupManager { get { return this; } }

		#region iSCSI

		public void DiscoverTargets(string bsPortal, int nPort, IDSAsyncDiscoverTargetsResultHandler pResultHandler)
		{
			var names = _targets.Where(t => IsAt(t, bsPortal, nPort)).Select(t => t.Name).ToList();
			pResultHandler.OnDiscoverTargetsFinished(names.Count == 0 ? Operation.ErrorConnectionRefused : 0, new Found(names, null));
		}

		public void ReportLuns(TiSCSIConnectionParams connectionParams, IDSAsyncReportLunsResultHandler pResultHandler)
		{
			Target target;
			int error = Connect(connectionParams, out target);
			pResultHandler.OnReportLunsFinished(error, new Found(null, error == 0 ? target.Luns : new List<KeyValuePair<string, EDeviceType>>()));
		}

		private static bool IsAt(Target target, string portal, long port)
		{
			return string.Equals(target.Portal, portal, StringComparison.OrdinalIgnoreCase) && target.Port == port;
		}

		private int Connect(TiSCSIConnectionParams p, out Target target)
		{
			target = _targets.FirstOrDefault(t => IsAt(t, p.bsPortal, p.nPort) && t.Name == p.bsTargetName);
			if (target == null)
				return Operation.ErrorNotFound;
			return target.Login == (p.bsChapTargetLogin ?? "") && target.Password == (p.bsChapTargetPassword ?? "") ? 0 : Operation.ErrorLogonFailure;
		}

		public int GetSessionsCount() { return _sessions.Count; }
		public TiSCSISessionInfo GetSessionInfo(int nIndex) { return _sessions[nIndex]; }

		/// <summary>Logs on to the target and mounts the LUNs named (comma separated; none named: all of them).</summary>
		public void MountTarget(TiSCSIConnectionParams connectionParams, string bsLunNames, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				Target target;
				int error = Connect(connectionParams, out target);
				if (error != 0)
					return error;
				var session = new TiSCSISessionInfo { bsSessionId = Guid.NewGuid().ToString("B"), bsPortal = target.Portal, bsTargetName = target.Name, nPort = (uint)target.Port, bConnected = 1 };
				_sessions.Add(session);
				var names = (bsLunNames ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var lun in target.Luns.Where(l => names.Length == 0 || names.Contains(l.Key)))
					AddDevice(new TDevice { edDeviceType = lun.Value, bsSource = target.Name + "/" + lun.Key, bsAttachedId = session.bsSessionId, bIsiSCSI = 1 });
				report(100);
				DevicesChanged(null);
				return 0;
			});
		}

		public void RemoveSession(string bsSessionId, int bUnmountDevices, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				if (_sessions.RemoveAll(s => s.bsSessionId == bsSessionId) == 0)
					return Operation.ErrorNotFound;
				if (bUnmountDevices != 0)
					_devices.RemoveAll(d => d.bsAttachedId == bsSessionId);
				DevicesChanged(null);
				return 0;
			});
		}

		private class Found : IDSiSCSIDiscoveryTargets, IDSiSCSITargetLuns
		{
			private readonly List<string> _targets;
			private readonly List<KeyValuePair<string, EDeviceType>> _luns;

			public Found(List<string> targets, List<KeyValuePair<string, EDeviceType>> luns)
			{
				_targets = targets;
				_luns = luns;
			}

			public int GetCount() { return _targets != null ? _targets.Count : _luns.Count; }
			public string GetItem(int Index) { return _targets[Index]; }

			public void GetItem(int Index, out string pbsLun, out EDeviceType pDeviceType, out string pbsVendor, out string pbsModel, out string pbsRevision)
			{
				pbsLun = _luns[Index].Key;
				pDeviceType = _luns[Index].Value;
				pbsVendor = "StandIn";
				pbsModel = pDeviceType.ToString().Substring(2);
				pbsRevision = "1.0";
			}
		}

		#endregion

		#region Images and virtual devices

		/// <summary>
		/// Writes a VHD of the asked size, or for a crypted container a file of that size whose header holds the
		/// SHA-256 of its password (which Mount checks).
		/// </summary>
		public void CreateHDDImage(TCreateHDDImage imageParams, int nFlags, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				if (string.IsNullOrEmpty(imageParams.bsFileName) || imageParams.nImageSize <= 0 || (imageParams.bCrypted != 0 && string.IsNullOrEmpty(imageParams.bsPassword)))
					return Operation.ErrorInvalidParameter;
				if (imageParams.bCrypted == 0)
					Operation.WriteVhd(imageParams.bsFileName, imageParams.nImageSize, imageParams.bDynamicSizeImage != 0);
				else
					using (var file = new FileStream(imageParams.bsFileName, FileMode.Create))
					{
						file.SetLength(imageParams.nImageSize);
						var header = PasswordHash(imageParams.bsPassword);
						file.Write(header, 0, header.Length);
					}
				report(100);
				return 0;
			});
		}

		private static byte[] PasswordHash(string password)
		{
			using (var sha = SHA256.Create())
				return sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
		}

		private static bool IsCrypted(string path)
		{
			return CryptedExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
		}

		/// <summary>
		/// Mounts the image on a new device (no image: an empty drive), with the options of the map bsParams: CurrentDrive
		/// (a letter, "-" for none), MountFolderPath, DvdRegion, AttachPhysDevice.
		/// </summary>
		public void Mount(string bsImagePath, string bsPassword, int nFlags, TDeviceEmulationType emulationType, IDSAsyncResultHandler pResultHandler, string bsParams)
		{
			Operation.Run(pResultHandler, report =>
			{
				var options = NetworkDeviceManagerStandIn.ReadMap(bsParams);
				string letter, folder, region, attached;
				options.TryGetValue("CurrentDrive", out letter);
				options.TryGetValue("MountFolderPath", out folder);
				options.TryGetValue("DvdRegion", out region);
				options.TryGetValue("AttachPhysDevice", out attached);
				var path = string.IsNullOrEmpty(letter) ? null : letter == "-" ? "" : letter.Substring(0, 1).ToUpperInvariant() + ":";
				if (!string.IsNullOrEmpty(path) && _devices.Any(d => d.bsDevicePath == path))
					return ErrorAlreadyExists;
				if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
					return Operation.ErrorPathNotFound;
				var device = new TDevice { edDeviceType = EDeviceType.enODD, bsSource = bsImagePath ?? "", emulationType = emulationType, bsDevicePath = path,
					bsMountedFolder = folder, nDvdRegion = int.TryParse(region, out var dvdRegion) ? dvdRegion : 0, bsAttachedId = attached };
				if (string.IsNullOrEmpty(bsImagePath))
				{
					AddDevice(device);
					DevicesChanged(null);
					return 0;
				}
				if (!File.Exists(bsImagePath))
					return Operation.ErrorFileNotFound;
				if (_devices.Any(d => string.Equals(d.bsSource, bsImagePath, StringComparison.OrdinalIgnoreCase)))
					return ErrorAlreadyExists;
				if (IsCrypted(bsImagePath))
				{
					var header = new byte[32];
					using (var file = File.OpenRead(bsImagePath))
						file.Read(header, 0, header.Length);
					if (!header.SequenceEqual(PasswordHash(bsPassword)))
						return ErrorInvalidPassword;
				}
				else if (new ImageInfoStandIn(bsImagePath).ImageValidation != EngineLib.ImageValidation.ivValid)
					return ErrorInvalidData;
				if (HddExtensions.Contains(Path.GetExtension(bsImagePath).ToLowerInvariant()))
					device.edDeviceType = EDeviceType.enHDD;
				AddDevice(device);
				report(100);
				DevicesChanged(bsImagePath);
				return 0;
			});
		}

		public void MountRAM(int nSizeMB, EHDDFSType fsType, string bsParams, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				if (nSizeMB <= 0)
					return Operation.ErrorInvalidParameter;
				AddDevice(new TDevice { edDeviceType = EDeviceType.enHDD, bsSource = "RamDisc:" + nSizeMB + "MB " + fsType.ToString().Substring(2) });
				report(100);
				DevicesChanged(null);
				return 0;
			});
		}

		/// <summary>Mounts a writable disc drive over the image file, creating the file empty when it is not there.</summary>
		public void CreateWritebleODDDevice(string bsImagePath, string bsPassword, int nFlags, IDSAsyncResultHandler pResultHandler, EWritebleDiscType discType, string bsParams)
		{
			Operation.Run(pResultHandler, report =>
			{
				if (string.IsNullOrEmpty(bsImagePath))
					return Operation.ErrorInvalidParameter;
				if (!File.Exists(bsImagePath))
					File.Create(bsImagePath).Dispose();
				AddDevice(new TDevice { edDeviceType = EDeviceType.enODD, bsSource = bsImagePath, bIsWritable = 1, bsInterface = discType.ToString().Substring(2) });
				report(100);
				DevicesChanged(bsImagePath);
				return 0;
			});
		}

		/// <summary>Adds the device under the drive letter it asks for, else the first free one from E, with a new id.</summary>
		private void AddDevice(TDevice device)
		{
			var letter = Enumerable.Range('E', 22).Select(c => (char)c).FirstOrDefault(c => _devices.All(d => d.bsDevicePath != c + ":"));
			device.bsId = "dev" + _nextDevice++;
			device.bsName = Path.GetFileName(device.bsSource);
			device.bsDeviceType = device.edDeviceType.ToString().Substring(2);
			device.bsDevicePath = device.bsDevicePath ?? (letter == 0 ? "" : letter + ":");
			device.bIsAdvancedDevice = device.emulationType == TDeviceEmulationType.etStandard ? 0 : 1;
			_devices.Add(device);
		}

		private void DevicesChanged(string imagePath)
		{
			foreach (var handler in _deviceHandlers.ToList())
			{
				if (imagePath != null)
					handler.OnImageMountStateChanged(imagePath);
				handler.OnDevicesChanged();
			}
		}

		public void RefreshDevicesInfo() { DevicesChanged(null); }

		public void Unmount(string bsDeviceId, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				int index = _devices.FindIndex(d => d.bsId == bsDeviceId);
				if (index < 0)
					return Operation.ErrorNotFound;
				var source = _devices[index].bsSource;
				_devices.RemoveAt(index);
				DevicesChanged(File.Exists(source) ? source : null);
				return 0;
			});
		}
		public int DevicesCount { get { return _devices.Count; } }
		public void GetDevice(int nIndex, out TDevice device) { device = _devices[nIndex]; }

		/// <summary>Applies the settings whose bSet flag is set; a letter another device holds is refused.</summary>
		public void SetDeviceParameters(string bsDeviceId, TDeviceParameters parameters)
		{
			int index = _devices.FindIndex(d => d.bsId == bsDeviceId);
			if (index < 0)
				throw Operation.Error(Operation.ErrorNotFound);
			var device = _devices[index];
			if (parameters.bSetLetter != 0)
			{
				var letter = char.ToUpperInvariant((char)(byte)parameters.cLetter);
				var path = char.IsLetter(letter) ? letter + ":" : "";
				if (path != "" && _devices.Any(d => d.bsId != bsDeviceId && d.bsDevicePath == path))
					throw Operation.Error(ErrorAlreadyExists);
				device.bsDevicePath = path;
			}
			if (parameters.bSetMountFolder != 0)
			{
				if (!string.IsNullOrEmpty(parameters.bsMountFolder) && !Directory.Exists(parameters.bsMountFolder))
					throw Operation.Error(Operation.ErrorPathNotFound);
				device.bsMountedFolder = parameters.bsMountFolder;
			}
			if (parameters.bSetDvdRegion != 0)
				device.nDvdRegion = parameters.nDvdRegion;
			if (parameters.bSetWorkAfterEject != 0)
				device.bWorkAfterEject = parameters.bWorkAfterEject;
			if (parameters.bSetAutoplay != 0)
				device.bAutoplayNotification = parameters.bAutoplayNotification;
			if (parameters.bSetAttachment != 0)
				device.bsAttachedId = parameters.sAttchedDeviceId;
			if (parameters.bSetXML != 0)
				device.bsPathXML = parameters.bsPathXML;
			_devices[index] = device;
		}

		public void AddEventHandler(IDSDeviceManagerEvents pEventHandler) { _deviceHandlers.Add(pEventHandler); }
		public void RemoveEventHandler(IDSDeviceManagerEvents pEventHandler) { _deviceHandlers.Remove(pEventHandler); }

		#endregion

		#region Backup tasks

		public int TasksCount { get { return _tasks.Count; } }
		public void GetTaskParameters(int nTaskIdx, out TBackupTaskParameters pTaskParameters) { pTaskParameters = _tasks[nTaskIdx]; }
		public void GetTaskParametersByGuid(string bsGuid, out TBackupTaskParameters pTaskParameters) { pTaskParameters = _tasks[TaskIndex(bsGuid)]; }

		private int TaskIndex(string guid)
		{
			int index = _tasks.FindIndex(t => t.bsGuid == guid);
			if (index < 0)
				throw Operation.Error(Operation.ErrorNotFound);
			return index;
		}

		public void CreateTask(TSetBackupTaskParameters taskParameters, uint dwProcessId, IDSAsyncResultHandler pResultHandler)
		{
			var task = new TBackupTaskParameters { bsGuid = Guid.NewGuid().ToString("B"), status = EBackupTaskStatus.ebtsWaiting };
			Operation.Run(pResultHandler, report =>
			{
				if (_tasks.Any(t => t.bsName == taskParameters.bsName))
					return ErrorAlreadyExists;
				if (!Apply(ref task, taskParameters))
					return Operation.ErrorInvalidParameter;
				_tasks.Add(task);
				return 0;
			});
			if (taskParameters.bStartTask != 0 && _tasks.Any(t => t.bsGuid == task.bsGuid))
				StartTask(task.bsGuid, null);
		}

		public void SetTaskParameters(string bsGuid, TSetBackupTaskParameters taskParameters, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				int index = TaskIndex(bsGuid);
				var task = _tasks[index];
				if (!Apply(ref task, taskParameters))
					return Operation.ErrorInvalidParameter;
				_tasks[index] = task;
				return 0;
			});
		}

		private static bool Apply(ref TBackupTaskParameters task, TSetBackupTaskParameters p)
		{
			if (string.IsNullOrEmpty(p.bsName) || string.IsNullOrEmpty(p.bsSource) || string.IsNullOrEmpty(p.bsDestination))
				return false;
			task.bsName = p.bsName;
			task.bsSource = p.bsSource;
			task.bsSourceExceptions = p.bsSourceExceptions;
			task.bsDestination = p.bsDestination;
			task.bsDestinationParam = p.bsDestinationParam;
			task.bsMailAgentGuid = p.bsMailAgentGuid;
			task.bsMailRecipient = p.bsMailRecipient;
			task.startDate = p.startDate;
			task.startEventType = p.startEventType;
			task.eventType = p.eventType;
			task.periodMinutes = p.periodMinutes;
			task.bDeleteFilesOnSync = p.bDeleteFilesOnSync;
			task.bAlwaysExecute = p.bAlwaysExecute;
			task.bOverrideFilesOnSync = p.bOverrideFilesOnSync;
			task.bSendMailOnStart = p.bSendMailOnStart;
			task.bSendMailOnFinish = p.bSendMailOnFinish;
			task.bSendMailOnFail = p.bSendMailOnFail;
			return true;
		}

		/// <summary>Copies the task's source (a file or a folder) into its destination folder, reporting to the handlers.</summary>
		public void StartTask(string bsGuid, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				int index = TaskIndex(bsGuid);
				var task = _tasks[index];
				Changed(ref task, index, EBackupTaskStatus.ebtsProcessing, EBackupTaskChangingEvent.ebcStarted, 0);
				var files = File.Exists(task.bsSource) ? new[] { task.bsSource }
					: Directory.Exists(task.bsSource) ? Directory.GetFiles(task.bsSource, "*", SearchOption.AllDirectories) : null;
				if (files == null)
				{
					Changed(ref task, index, EBackupTaskStatus.ebtsWaiting, EBackupTaskChangingEvent.ebcFailedSourceUnreachable, 0);
					return Operation.ErrorPathNotFound;
				}
				var root = File.Exists(task.bsSource) ? Path.GetDirectoryName(task.bsSource) : task.bsSource;
				for (int i = 0; i < files.Length; i++)
				{
					var target = Path.Combine(task.bsDestination, files[i].Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, '\\', '/'));
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(files[i], target, true);
					int percent = (i + 1) * 100 / files.Length;
					Changed(ref task, index, EBackupTaskStatus.ebtsProcessing, EBackupTaskChangingEvent.ebcPercentChanges, percent);
					if (!report(percent))
					{
						Changed(ref task, index, EBackupTaskStatus.ebtsWaiting, EBackupTaskChangingEvent.ebcCanceled, percent);
						return Operation.ErrorCancelled;
					}
				}
				task.lastTryTimeBackup = (ulong)DateTime.Now.ToFileTime();
				Changed(ref task, index, EBackupTaskStatus.ebtsWaiting, EBackupTaskChangingEvent.ebcSuccessFinish, 100);
				return 0;
			});
		}

		private void Changed(ref TBackupTaskParameters task, int index, EBackupTaskStatus status, EBackupTaskChangingEvent changingEvent, int percent)
		{
			task.status = status;
			task.backupProgress = percent;
			if (changingEvent != EBackupTaskChangingEvent.ebcPercentChanges && changingEvent != EBackupTaskChangingEvent.ebcStarted)
				task.lastStatus = changingEvent;
			_tasks[index] = task;
			foreach (var handler in _backupHandlers.ToList())
				handler.OnTaskChanged(task.bsGuid, changingEvent, percent);
		}

		public void EnableTask(string bsGuid, IDSAsyncResultHandler pResultHandler) { SetStatus(bsGuid, EBackupTaskStatus.ebtsWaiting, pResultHandler); }
		public void DisableTask(string bsGuid, IDSAsyncResultHandler pResultHandler) { SetStatus(bsGuid, EBackupTaskStatus.ebtsStopped, pResultHandler); }
		public void EnableAll(IDSAsyncResultHandler pResultHandler) { SetStatus(null, EBackupTaskStatus.ebtsWaiting, pResultHandler); }
		public void DisableAll(IDSAsyncResultHandler pResultHandler) { SetStatus(null, EBackupTaskStatus.ebtsStopped, pResultHandler); }

		private void SetStatus(string guid, EBackupTaskStatus status, IDSAsyncResultHandler handler)
		{
			Operation.Run(handler, report =>
			{
				for (int i = 0; i < _tasks.Count; i++)
					if (guid == null || _tasks[i].bsGuid == guid)
					{
						var task = _tasks[i];
						task.status = status;
						_tasks[i] = task;
					}
				return guid == null || _tasks.Any(t => t.bsGuid == guid) ? 0 : Operation.ErrorNotFound;
			});
		}

		public void RemoveTask(string bsGuid, IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report => _tasks.RemoveAll(t => t.bsGuid == bsGuid) > 0 ? 0 : Operation.ErrorNotFound);
		}

		public void RemoveAll(IDSAsyncResultHandler pResultHandler)
		{
			Operation.Run(pResultHandler, report =>
			{
				_tasks.Clear();
				return 0;
			});
		}

		public void AddEventHandler(IDSBackupManagerEvents pEventHandler) { _backupHandlers.Add(pEventHandler); }
		public void RemoveEventHandler(IDSBackupManagerEvents pEventHandler) { _backupHandlers.Remove(pEventHandler); }

		#endregion
	}
}
