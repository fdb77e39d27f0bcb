// Stand-in for the file-transfer service's network device manager (networkDeviceManager): the devices it can reach
// and has added, kept in memory; a device's files are the folder network/<device id>/ under the state folder (its
// categories are the folders in it); answers go to the IDSNetworkDeviceManagerEvents handlers on the calling thread.
// Not the real service.
//
// Lists given as text: a category list, a folder list (TFSList.bsStructure) and the devices' backup tasks
// (GetBackupTasks) hold one entry a line; a backup task line is id, name, destination device id, source device id,
// source, destination and status, separated by tabs. Paths inside a device are relative, parts joined with '/'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElriNex;

namespace EngineStandIn
{
	public class NetworkDeviceManagerStandIn : IDSNetworkDeviceManager
	{
		private readonly string _folder;
		private readonly int _port;
		private readonly List<TNetworkDevice> _reachable = new List<TNetworkDevice>();
		private readonly List<TNetworkDevice> _devices = new List<TNetworkDevice>();
		private readonly List<IDSNetworkDeviceManagerEvents> _handlers = new List<IDSNetworkDeviceManagerEvents>();
		private readonly Dictionary<int, string> _tasks = new Dictionary<int, string>();
		private readonly Dictionary<string, int[]> _auth = new Dictionary<string, int[]>();
		private readonly HashSet<string> _creatingBackup = new HashSet<string>();
		private EFTServiceStatus _status = EFTServiceStatus.efsStopped;

		/// <summary>A service that keeps its files under stateFolder/network and listens on defaultPort once started.</summary>
		public NetworkDeviceManagerStandIn(string stateFolder, int defaultPort)
		{
			_folder = Path.Combine(stateFolder, "network");
			_port = defaultPort;
		}

		public List<TBackupTaskInfo> BackupTasks { get; } = new List<TBackupTaskInfo>();
		public HashSet<string> Browsing { get; } = new HashSet<string>();
		public HashSet<string> BrowsingMe { get; } = new HashSet<string>();
		public HashSet<string> Queued { get; } = new HashSet<string>();

		/// <summary>Makes a device reachable at ip:port (its id is "ip:port"); its files go into DeviceFolder(id).</summary>
		public TNetworkDevice AddReachableDevice(string ip, int port, string name, int type)
		{
			var device = new TNetworkDevice { bsId = ip + ":" + port, bsIp = ip, port = port, bsName = name, type = type, bIsOnline = 1 };
			_reachable.Add(device);
			Directory.CreateDirectory(DeviceFolder(device.bsId));
			return device;
		}

		public void MakeUnreachable(string devId) { _reachable.RemoveAll(d => d.bsId == devId); }

		public string DeviceFolder(string devId) { return Path.Combine(_folder, devId.Replace(':', '_')); }

		/// <summary>A transfer task with the device, as one that failed and waits to be sent again.</summary>
		public int AddTask(string devId)
		{
			int id = _tasks.Count == 0 ? 1 : _tasks.Keys.Max() + 1;
			_tasks[id] = devId;
			return id;
		}

		public EFTServiceStatus ServiceStatus { get { return _status; } }

		public EFTServiceStatus Start(int nFlags)
		{
			try
			{
				Directory.CreateDirectory(Path.Combine(_folder, "Received"));
				_status = EFTServiceStatus.efsStarted;
			}
			catch (IOException)
			{
				_status = EFTServiceStatus.efsFailedInit;
			}
			return _status;
		}

		public int DeviceCount { get { return _devices.Count; } }
		public int DefaultPort { get { return _port; } }
		public TNetworkDevice GetDeviceByIdx(int nIndex) { return _devices[nIndex]; }

		public TNetworkDevice GetDeviceById(string bsDevId)
		{
			int index = _devices.FindIndex(d => d.bsId == bsDevId);
			if (index < 0)
				throw Operation.Error(Operation.ErrorNotFound);
			return _devices[index];
		}

		public void GetParameters(out TFTParameters parameters)
		{
			parameters = new TFTParameters
			{
				bsDevName = Environment.MachineName, bsStorage = Path.Combine(_folder, "Received"), port = _port, bsInterface = "", bsSharedFolders = "",
				bsDevicesAuth = string.Join("\n", _auth.Select(a => a.Key + "\t" + a.Value[0] + "\t" + a.Value[1])),
			};
		}

		private void RequireStarted()
		{
			if (_status != EFTServiceStatus.efsStarted)
				throw Operation.Error(1062);
		}

		private void Raise(Action<IDSNetworkDeviceManagerEvents> call) { _handlers.ToList().ForEach(call); }

		public void StartDiscovery()
		{
			RequireStarted();
			foreach (var device in _reachable.Where(r => _devices.All(d => d.bsId != r.bsId)))
				Raise(h => h.OnDeviceFound(device));
		}

		public void DiscoverDevice(string bsIp, int nPort)
		{
			RequireStarted();
			var found = _reachable.Where(r => r.bsIp == bsIp && r.port == nPort).ToList();
			if (found.Count == 0)
				Raise(h => h.OnDeviceNotFound(Operation.ErrorConnectionRefused));
			else if (_devices.All(d => d.bsId != found[0].bsId))
			{
				_devices.Add(found[0]);
				Raise(h => h.OnDeviceAdded(found[0]));
			}
		}

		/// <summary>Marks each added device online when it is reachable, offline when not.</summary>
		public void RefreshDevices()
		{
			RequireStarted();
			for (int i = 0; i < _devices.Count; i++)
			{
				var device = _devices[i];
				device.bIsOnline = _reachable.Any(r => r.bsId == device.bsId) ? 1 : 0;
				_devices[i] = device;
				Raise(h => h.OnDeviceUpdated(device.bsId, device.bsName, device.bIsFavorite, device.bIsOnline));
			}
		}

		private TNetworkDevice Online(string devId)
		{
			var device = GetDeviceById(devId);
			if (device.bIsOnline == 0 || _reachable.All(r => r.bsId != devId))
				throw Operation.Error(Operation.ErrorConnectionRefused);
			return device;
		}

		private string[] Categories(string devId)
		{
			return Directory.GetDirectories(DeviceFolder(devId)).Select(Path.GetFileName).OrderBy(n => n).ToArray();
		}

		public void RequestCategories(string bsDevId)
		{
			var device = Online(bsDevId);
			Browsing.Add(bsDevId);
			Raise(h => h.OnCategoriesRequestStarted(bsDevId));
			var categories = Categories(bsDevId);
			for (int i = 0; i < categories.Length; i++)
			{
				var category = new TFSCategory { bsPath = categories[i], bsName = categories[i], bsFormattedPath = categories[i], bsReadablePath = categories[i], type = i, bsStructure = "" };
				Raise(h => h.OnCategoryFound(bsDevId, category));
			}
			Raise(h => h.OnCategoriesRequestFinished(bsDevId, device.bsName, 0));
		}

		public void FinishBrowse(string bsDevId) { Browsing.Remove(bsDevId); }
		public void CancelFilesRemove(string bsDevId) { GetDeviceById(bsDevId); }
		public void SubscribeToProgress(string bsDevId, string bsMap) { GetDeviceById(bsDevId); }
		public void UnSubscribeFromProgress(string bsDevId, string bsMap) { GetDeviceById(bsDevId); }

		/// <summary>bsMap names a file of the device; its thumbnail is a copy under network/thumbnails.</summary>
		public void AddToThumbnailQueue(string bsDevId, string bsMap)
		{
			Online(bsDevId);
			Queued.Add(bsDevId + "/" + bsMap);
			var file = Path.Combine(DeviceFolder(bsDevId), bsMap);
			var thumbnail = Path.Combine(_folder, "thumbnails", bsDevId.Replace(':', '_') + "_" + bsMap.Replace('/', '_'));
			if (File.Exists(file))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(thumbnail));
				File.Copy(file, thumbnail, true);
			}
			Raise(h => h.OnThumbnailGot(bsDevId, bsMap, File.Exists(file) ? thumbnail : "", File.Exists(file) ? 0 : Operation.ErrorFileNotFound));
		}

		public void RemoveFromThumbnailQueue(string bsDevId, string bsMap) { Queued.Remove(bsDevId + "/" + bsMap); }
		public void RemoveFromPreviewQueue(string bsDevId, string bsMap) { Queued.Remove(bsDevId + "/" + bsMap); }

		public void CancelTask(TTaskIdent taskIdent) { EndTask(taskIdent.taskId, Operation.ErrorCancelled, 0); }
		public void ResendTask(int nTaskId) { EndTask(nTaskId, 0, 1); }
		public void CancelResend(int nTaskId) { EndTask(nTaskId, Operation.ErrorCancelled, 0); }

		private void EndTask(int taskId, int error, int repeat)
		{
			string devId;
			if (!_tasks.TryGetValue(taskId, out devId))
				throw Operation.Error(Operation.ErrorNotFound);
			_tasks.Remove(taskId);
			var ident = new TTaskIdent { taskId = taskId, bsDevId = devId };
			Raise(h => h.OnSendingTaskFinished(ident, error, repeat, 1));
		}

		public void CancelBackupTask(TBackupTaskBaseInfo taskInfo)
		{
			if (BackupTasks.RemoveAll(t => t.baseInfo.bsId == taskInfo.bsId) == 0)
				throw Operation.Error(Operation.ErrorNotFound);
		}

		public void UpdateAuthDevice(string bsDevId, int nBrowseLevel, int nTransferLevel)
		{
			_auth[bsDevId] = new[] { nBrowseLevel, nTransferLevel };
			var name = _devices.Where(d => d.bsId == bsDevId).Select(d => d.bsName).FirstOrDefault() ?? bsDevId;
			Raise(h => h.OnAuthDeviceUpdated(bsDevId, name, nBrowseLevel, nTransferLevel));
		}

		public void StopBrowsingMe(string bsDevId) { BrowsingMe.Remove(bsDevId); }

		public string GetBackupTasks()
		{
			return string.Join("\n", BackupTasks.Select(t => string.Join("\t", t.baseInfo.bsId, t.bsName, t.baseInfo.bsDestDevId,
				t.baseInfo.bsSourceDevId, t.bsSource, t.bsDestination, t.currStatus)));
		}

		public void RequestBackupCategories(string bsDevId)
		{
			Online(bsDevId);
			_creatingBackup.Add(bsDevId);
			Raise(h => h.OnBackupCategoriesGot(bsDevId, new TFTCategoriesList { bsCatList = string.Join("\n", Categories(bsDevId)) }, 0));
		}

		/// <summary>Lists the folders inside bsPath (relative to the device) as relative paths.</summary>
		public void RequestFolders(string bsDevId, string bsPath, string bsCategoryRoot)
		{
			Online(bsDevId);
			Raise(h => h.OnRequestFoldersStarted(bsDevId));
			var folder = Path.Combine(DeviceFolder(bsDevId), bsPath ?? "");
			var folders = Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(f => (bsPath + "/" + Path.GetFileName(f)).TrimStart('/')) : null;
			Raise(h => h.OnRequestFoldersFinished(bsDevId, new TFSList { bsParent = bsPath, bsStructure = folders == null ? "" : string.Join("\n", folders) },
				folders == null ? Operation.ErrorPathNotFound : 0));
		}

		public void FinishBackupTaskCreation(string bsDevId)
		{
			bool started = _creatingBackup.Remove(bsDevId);
			Raise(h => h.OnBackupTaskCreationFinished(bsDevId, started ? 0 : Operation.ErrorNotFound));
		}

		public void AddEventHandler(IDSNetworkDeviceManagerEvents pEventHandler) { _handlers.Add(pEventHandler); }
		public void RemoveEventHandler(IDSNetworkDeviceManagerEvents pEventHandler) { _handlers.Remove(pEventHandler); }
	}
}
