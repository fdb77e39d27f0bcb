// Stand-in for the file-transfer service's network device manager (networkDeviceManager): the devices it can reach
// and has added, kept in memory; a device's files are the folder network/<device id>/ under the state folder (its
// categories are the folders in it, pictures and videos alone make a gallery); answers go to the
// IDSNetworkDeviceManagerEvents handlers on the calling thread, the progress of a copy after each of its steps.
// Not the real service.
//
// Text the service exchanges is a map "key=value;" ('\', '=' and ';' escaped by '\'); a list is a map of "count" and
// "0".."n-1", each value an entry's map. Paths inside a device are relative to its folder, parts joined with '/'.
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
		private readonly Dictionary<string, string> _authNames = new Dictionary<string, string>();
		private string _devName, _storage, _sharedFolders;
		private readonly Dictionary<string, List<string>> _creatingBackup = new Dictionary<string, List<string>>();
		private readonly Dictionary<string, string> _shown = new Dictionary<string, string>();
		private readonly HashSet<string> _subscribed = new HashSet<string>();
		private static readonly string[] Pictures = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic" }, Videos = { ".mp4", ".mov", ".avi", ".mkv", ".3gp" };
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

		private string LocalPath(string devId, string path) { return Path.Combine(DeviceFolder(devId), (path ?? "").Replace('/', Path.DirectorySeparatorChar)); }

		public static string Map(params string[] keysAndValues)
		{
			var text = new System.Text.StringBuilder();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
				text.Append(Escape(keysAndValues[i])).Append('=').Append(Escape(keysAndValues[i + 1] ?? "")).Append(';');
			return text.ToString();
		}

		private static string Escape(string text) { return text.Replace("\\", "\\\\").Replace("=", "\\=").Replace(";", "\\;"); }

		public static string List(IEnumerable<string> entries)
		{
			var list = entries.ToList();
			return Map(new[] { "count", list.Count.ToString() }.Concat(list.SelectMany((e, i) => new[] { i.ToString(), e })).ToArray());
		}

		public static Dictionary<string, string> ReadMap(string text)
		{
			var map = new Dictionary<string, string>();
			var part = new System.Text.StringBuilder();
			string key = null;
			for (int i = 0; i < (text ?? "").Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
					part.Append(text[++i]);
				else if (text[i] == '=' && key == null)
				{
					key = part.ToString();
					part.Clear();
				}
				else if (text[i] == ';')
				{
					if (key != null)
						map[key] = part.ToString();
					key = null;
					part.Clear();
				}
				else
					part.Append(text[i]);
			}
			return map;
		}

		public static List<string> ReadList(string text)
		{
			var map = ReadMap(text);
			string count;
			int n;
			int.TryParse(map.TryGetValue("count", out count) ? count : "0", out n);
			return Enumerable.Range(0, n).Where(i => map.ContainsKey(i.ToString())).Select(i => map[i.ToString()]).ToList();
		}

		/// <summary>A file or folder of the device as a map: Name, Path, RelPath, FormattedPath, Lmd (ms after 1970), Size, IsFolder.</summary>
		private string FileMap(string devId, string path)
		{
			var item = Item(devId, path);
			return Map("Name", item.Name, "Path", item.Path, "RelPath", item.RelPathWithFileName, "FormattedPath", item.FormattedPath,
				"Lmd", item.Lmd.ToString(), "Size", item.Size.ToString(), "IsFolder", item.IsFolder.ToString());
		}

		private TFSItem Item(string devId, string path)
		{
			var local = LocalPath(devId, path);
			var folder = Directory.Exists(local);
			var info = folder ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local);
			return new TFSItem
			{
				Name = info.Name, Path = path, RelPathWithFileName = path, FormattedPath = path, IsFolder = folder ? 1 : 0,
				Size = folder || !info.Exists ? 0 : (ulong)((FileInfo)info).Length,
				Lmd = info.Exists ? (ulong)(info.LastWriteTimeUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds : 0,
			};
		}

		private IEnumerable<string> Entries(string devId, string path, bool foldersOnly)
		{
			var local = LocalPath(devId, path);
			var entries = Directory.GetDirectories(local).Concat(foldersOnly ? new string[0] : Directory.GetFiles(local));
			return entries.Select(e => (path + "/" + Path.GetFileName(e)).TrimStart('/')).OrderBy(e => e);
		}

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

		/// <summary>bsDevicesAuth: a map of device id to the device's map ("name", "bal" browse level, "tal" transfer level).</summary>
		public void GetParameters(out TFTParameters parameters)
		{
			parameters = new TFTParameters
			{
				bsDevName = _devName ?? Environment.MachineName, bsStorage = _storage ?? Path.Combine(_folder, "Received"), port = _port, bsInterface = "",
				bsSharedFolders = _sharedFolders ?? "",
				bsDevicesAuth = Map(_auth.SelectMany(a => new[] { a.Key, Map("name", AuthName(a.Key), "bal", a.Value[0].ToString(), "tal", a.Value[1].ToString()) }).ToArray()),
			};
		}

		private string AuthName(string devId)
		{
			string name;
			return _authNames.TryGetValue(devId, out name) ? name : _devices.Where(d => d.bsId == devId).Select(d => d.bsName).FirstOrDefault() ?? devId;
		}

		/// <summary>Keeps the settings; the receive folder must exist. The devices of bsDevicesAuth replace the allowed devices.</summary>
		public void SetParameters(TFTParameters parameters)
		{
			if (!Directory.Exists(parameters.bsStorage))
				throw Operation.Error(Operation.ErrorPathNotFound);
			_devName = parameters.bsDevName;
			_storage = parameters.bsStorage;
			_sharedFolders = parameters.bsSharedFolders;
			_auth.Clear();
			_authNames.Clear();
			foreach (var device in ReadMap(parameters.bsDevicesAuth ?? ""))
			{
				var details = ReadMap(device.Value);
				int browse, transfer;
				string text;
				int.TryParse(details.TryGetValue("bal", out text) ? text : "0", out browse);
				int.TryParse(details.TryGetValue("tal", out text) ? text : "0", out transfer);
				_auth[device.Key] = new[] { browse, transfer };
				if (details.TryGetValue("name", out text))
					_authNames[device.Key] = text;
			}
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

		/// <summary>The kind of a category from the files in it: Images (1) or Video (2) when they are all pictures or videos, else Other (0).</summary>
		private int Kind(string devId, string category)
		{
			var types = Directory.GetFiles(LocalPath(devId, category), "*", SearchOption.AllDirectories).Select(f => Path.GetExtension(f).ToLowerInvariant()).ToList();
			if (types.Count == 0 || types.Any(t => !Pictures.Contains(t) && !Videos.Contains(t)))
				return 0;
			return types.Any(Pictures.Contains) ? 1 : 2;
		}

		/// <summary>Each category with its kind and the listing of its root, which the client then shows.</summary>
		public void RequestCategories(string bsDevId)
		{
			var device = Online(bsDevId);
			Browsing.Add(bsDevId);
			Raise(h => h.OnCategoriesRequestStarted(bsDevId));
			foreach (var name in Categories(bsDevId))
			{
				_shown.Remove(bsDevId + "/" + name);
				var category = new TFSCategory { bsPath = name, bsName = name, bsFormattedPath = name, bsReadablePath = name, type = Kind(bsDevId, name),
					bsStructure = List(Entries(bsDevId, name, false).Select(e => FileMap(bsDevId, e))) };
				Raise(h => h.OnCategoryFound(bsDevId, category));
			}
			Raise(h => h.OnCategoriesRequestFinished(bsDevId, device.bsName, 0));
		}

		public void FinishBrowse(string bsDevId)
		{
			if (Browsing.Remove(bsDevId))
				Raise(h => h.OnFinishedBrowsingSmb(bsDevId, 0));
		}

		public void CancelFilesRemove(string bsDevId) { GetDeviceById(bsDevId); }

		/// <summary>bsMap lists formatted paths; each step of a later copy of such a file is told to its task's subscribers.</summary>
		public void SubscribeToProgress(string bsDevId, string bsMap)
		{
			GetDeviceById(bsDevId);
			_subscribed.UnionWith(ReadList(bsMap).Select(p => bsDevId + "/" + p));
		}

		public void UnSubscribeFromProgress(string bsDevId, string bsMap)
		{
			GetDeviceById(bsDevId);
			_subscribed.ExceptWith(ReadList(bsMap).Select(p => bsDevId + "/" + p));
		}

		/// <summary>bsMap lists file maps (count, 0..n-1); the thumbnail of the file at each one's Path is a copy under network/thumbnails.</summary>
		public void AddToThumbnailQueue(string bsDevId, string bsMap)
		{
			Online(bsDevId);
			foreach (string path in QueuedPaths(bsMap))
			{
				Queued.Add(bsDevId + "/" + path);
				var file = LocalPath(bsDevId, path);
				var thumbnail = Path.Combine(_folder, "thumbnails", bsDevId.Replace(':', '_') + "_" + path.Replace('/', '_'));
				if (File.Exists(file))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(thumbnail));
					File.Copy(file, thumbnail, true);
				}
				Raise(h => h.OnThumbnailGot(bsDevId, path, File.Exists(file) ? thumbnail : "", File.Exists(file) ? 0 : Operation.ErrorFileNotFound));
			}
		}

		private static IEnumerable<string> QueuedPaths(string bsMap)
		{
			return ReadList(bsMap).Select(f => { string path; ReadMap(f).TryGetValue("Path", out path); return path ?? ""; }).ToList();
		}

		public void RemoveFromThumbnailQueue(string bsDevId, string bsMap) { Queued.ExceptWith(QueuedPaths(bsMap).Select(p => bsDevId + "/" + p)); }
		public void RemoveFromPreviewQueue(string bsDevId, string bsMap) { Queued.ExceptWith(QueuedPaths(bsMap).Select(p => bsDevId + "/" + p)); }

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
			bool added = !_auth.ContainsKey(bsDevId);
			_auth[bsDevId] = new[] { nBrowseLevel, nTransferLevel };
			var name = _devices.Where(d => d.bsId == bsDevId).Select(d => d.bsName).FirstOrDefault() ?? bsDevId;
			if (added)
				Raise(h => h.OnAuthDeviceAdded(bsDevId, name, nBrowseLevel, nTransferLevel));
			else
				Raise(h => h.OnAuthDeviceUpdated(bsDevId, name, nBrowseLevel, nTransferLevel));
		}

		public void StopBrowsingMe(string bsDevId) { BrowsingMe.Remove(bsDevId); }

		public string GetBackupTasks()
		{
			return List(BackupTasks.Select(t => Map("id", t.baseInfo.bsId, "sourceDevId", t.baseInfo.bsSourceDevId, "destDevId", t.baseInfo.bsDestDevId,
				"name", t.bsName, "source", t.bsSource, "destination", t.bsDestination, "connDeviceInfo", t.bsConnDeviceInfo, "creationTime", t.creationTime.ToString(),
				"every", t.every.ToString(), "lastSuccTime", t.lastSuccTimeBackup.ToString(), "lastTryTime", t.lastTryTimeBackup.ToString(),
				"lastStatusErr", t.lastStatusErr.ToString(), "isStartAfterSave", t.isStartAfterSave.ToString(), "devType", t.devType.ToString())));
		}

		public void RequestBackupCategories(string bsDevId)
		{
			Online(bsDevId);
			_creatingBackup[bsDevId] = new List<string>();
			var categories = Categories(bsDevId).Select(c => Map("name", c, "path", c, "formattedPath", c, "readablePath", c, "type", Kind(bsDevId, c).ToString()));
			Raise(h => h.OnBackupCategoriesGot(bsDevId, new TFTCategoriesList { bsCatList = List(categories) }, 0));
		}

		/// <summary>Lists the folders inside bsPath (relative to the device) as relative paths.</summary>
		public void RequestFolders(string bsDevId, string bsPath, string bsCategoryRoot)
		{
			Online(bsDevId);
			Raise(h => h.OnRequestFoldersStarted(bsDevId));
			List<string> opened;
			if (_creatingBackup.TryGetValue(bsDevId, out opened) && !opened.Contains(bsCategoryRoot))
				opened.Add(bsCategoryRoot);
			var exists = Directory.Exists(LocalPath(bsDevId, bsPath));
			var folders = exists ? List(Entries(bsDevId, bsPath, true).Select(f => FileMap(bsDevId, f))) : "";
			Raise(h => h.OnRequestFoldersFinished(bsDevId, new TFSList { bsParent = bsPath, bsStructure = folders }, exists ? 0 : Operation.ErrorPathNotFound));
		}

		/// <summary>
		/// Creates the task the backup pages made for the device: its source is the categories they opened (all of the
		/// device's categories when none was opened), backed up into this PC's receive folder.
		/// </summary>
		public void FinishBackupTaskCreation(string bsDevId)
		{
			List<string> opened;
			bool started = _creatingBackup.TryGetValue(bsDevId, out opened) && _creatingBackup.Remove(bsDevId);
			if (started)
			{
				var device = GetDeviceById(bsDevId);
				TFTParameters parameters;
				GetParameters(out parameters);
				var sources = (opened.Count > 0 ? opened : Categories(bsDevId).ToList()).Select(c => Map("name", c, "path", c));
				// A device that has a task already (an edit) gets that task updated, under its own id.
				int edited = BackupTasks.FindIndex(t => t.baseInfo.bsSourceDevId == bsDevId);
				var task = new TBackupTaskInfo
				{
					baseInfo = new TBackupTaskBaseInfo { bsId = edited >= 0 ? BackupTasks[edited].baseInfo.bsId : Guid.NewGuid().ToString("N"), bsSourceDevId = bsDevId, bsDestDevId = parameters.bsDevName },
					bsName = device.bsName, bsSource = List(sources), bsDestination = Map("name", parameters.bsDevName, "path", parameters.bsStorage),
					bsConnDeviceInfo = Map("name", device.bsName), devType = device.type,
					creationTime = (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
				};
				if (edited >= 0)
					BackupTasks[edited] = task;
				else
					BackupTasks.Add(task);
			}
			Raise(h => h.OnBackupTaskCreationFinished(bsDevId, started ? 0 : Operation.ErrorNotFound));
		}

		public void UpdateDevice(string bsDevId, string bsName, int bIsFavorite)
		{
			var device = GetDeviceById(bsDevId);
			device.bsName = bsName;
			device.bIsFavorite = bIsFavorite;
			_devices[_devices.FindIndex(d => d.bsId == bsDevId)] = device;
			Raise(h => h.OnDeviceUpdated(bsDevId, bsName, bIsFavorite, device.bIsOnline));
		}

		public void RemoveDevice(string bsDevId)
		{
			if (_devices.RemoveAll(d => d.bsId == bsDevId) == 0)
				throw Operation.Error(Operation.ErrorNotFound);
			Raise(h => h.OnDeviceRemoved(bsDevId));
		}

		/// <summary>Lists the folder bsPath of the device: its folders and files as a list of file maps.</summary>
		public void RequestContent(string bsDevId, string bsPath)
		{
			Online(bsDevId);
			Browsing.Add(bsDevId);
			_shown[bsDevId + "/" + (bsPath ?? "").Split('/')[0]] = bsPath;
			Raise(h => h.OnRequestContentStarted(bsDevId));
			var exists = Directory.Exists(LocalPath(bsDevId, bsPath));
			var list = new TFSList { bsParent = bsPath, bsStructure = exists ? List(Entries(bsDevId, bsPath, false).Select(e => FileMap(bsDevId, e))) : "" };
			Raise(h => h.OnRequestContentFinished(bsDevId, list, exists ? 0 : Operation.ErrorPathNotFound));
		}

		/// <summary>
		/// The entries a send into target adds to what the client lists (its last listing in the target's category, else
		/// the category's root): the files, with no Path yet, when it lists the target; else the listed folder the target is in.
		/// </summary>
		private IEnumerable<string> Placeholders(string devId, string target, List<string> files, List<string> targets, int taskId)
		{
			string category = target.Split('/')[0], shown, task = Map("TaskId", taskId.ToString());
			if (!_shown.TryGetValue(devId + "/" + category, out shown))
				shown = category;
			if (target == shown)
				return files.Select((f, i) => Map("Name", Path.GetFileName(f), "FormattedPath", targets[i], "Size", (File.Exists(f) ? new FileInfo(f).Length : 0).ToString()) + task);
			return target.StartsWith(shown + "/") ? new[] { FileMap(devId, shown + "/" + target.Substring(shown.Length + 1).Split('/')[0]) + task } : new string[0];
		}

		/// <summary>Copies local files into the device folder bsTargetPath; the task is finished when this returns.</summary>
		public int SendFiles(string bsDevId, string bsPathsMap, string bsTargetPath)
		{
			var device = Online(bsDevId);
			var files = ReadList(bsPathsMap);
			var targets = files.Select(f => (bsTargetPath + "/" + Path.GetFileName(f)).TrimStart('/')).ToList();
			var ident = new TTaskIdent { taskId = AddTask(bsDevId), bsDevId = bsDevId };
			Raise(h => h.OnSendingTaskStarted(ident, device.bsName, files.Count));
			var placeholders = new TPlaceholdersList { bsStructure = List(Placeholders(bsDevId, bsTargetPath ?? "", files, targets, ident.taskId)) };
			Raise(h => h.OnAddProgressPlaceholders(bsDevId, placeholders, 0));
			int result = 0;
			for (int i = 0; i < files.Count; i++)
			{
				int error = Copy(files[i], LocalPath(bsDevId, targets[i]), Progress(ident, true, targets[i], i, files));
				result = result == 0 ? error : result;
				var placeholder = new TFSItem { Name = Path.GetFileName(targets[i]), FormattedPath = targets[i], RelPathWithFileName = targets[i] };
				Raise(h => h.OnFileSendingFinished(ident, error, 0, placeholder, Item(bsDevId, targets[i])));
			}
			_tasks.Remove(ident.taskId);
			Raise(h => h.OnSendingTaskFinished(ident, result, 0, 1));
			return ident.taskId;
		}

		/// <summary>Copies device files into the local folder bsToFolder (the receiving of the download); the task is finished when this returns.</summary>
		public int DownloadFiles(string bsDevId, string bsPathsMap, string bsToFolder)
		{
			var device = Online(bsDevId);
			var paths = ReadList(bsPathsMap);
			var sources = paths.Select(p => LocalPath(bsDevId, p)).ToList();
			var ident = new TTaskIdent { taskId = AddTask(bsDevId), bsDevId = bsDevId };
			Raise(h => h.OnDownloadTaskStarted(ident, device.bsName));
			int result = 0;
			for (int i = 0; i < paths.Count; i++)
			{
				var saved = Path.Combine(bsToFolder, Path.GetFileName(paths[i]));
				int error = Copy(sources[i], saved, Progress(ident, false, paths[i], i, sources));
				result = result == 0 ? error : result;
				Raise(h => h.OnFileReceivingFinished(ident, error, 0, saved, paths[i]));
			}
			_tasks.Remove(ident.taskId);
			Raise(h => h.OnReceivingTaskFinished(ident, result));
			Raise(h => h.OnDownloadTaskFinished(ident, result));
			return ident.taskId;
		}

		/// <summary>
		/// Tells the step of a task's copy of its file at index: the file's percent to the task's listeners and, when the
		/// client subscribed to the file, as its progress; the task's progress over all its files.
		/// </summary>
		private Action<int> Progress(TTaskIdent ident, bool sending, string path, int index, List<string> sources)
		{
			var task = new TTaskProgressInfo { filesNumb = (ulong)sources.Count, currentFileNumb = (ulong)index + 1, bsCurrFilePath = path, bsCurrFileName = Path.GetFileName(path),
				taskSize = (ulong)sources.Where(File.Exists).Sum(f => new FileInfo(f).Length) };
			return percent =>
			{
				task.percentage = (index * 100 + percent) / sources.Count;
				if (sending)
				{
					Raise(h => h.OnFileSendingUpdateProgress(ident, path, percent));
					Raise(h => h.OnSendingTaskProgress(ident, task));
				}
				else
				{
					Raise(h => h.OnFileReceivingUpdateProgress(ident, path, percent));
					Raise(h => h.OnReceivingTaskProgress(ident, task));
				}
				if (_subscribed.Contains(ident.bsDevId + "/" + path))
					Raise(h => h.OnFileSubscribedToProgress(ident, path, percent));
			};
		}

		/// <summary>Copies a file in steps of 64 KiB, telling the percent done after each; the error, or 0.</summary>
		private static int Copy(string from, string to, Action<int> progress)
		{
			if (!File.Exists(from))
				return Operation.ErrorFileNotFound;
			if (!Directory.Exists(Path.GetDirectoryName(to)))
				return Operation.ErrorPathNotFound;
			using (var source = File.OpenRead(from))
			using (var target = File.Create(to))
			{
				var buffer = new byte[65536];
				do
				{
					target.Write(buffer, 0, source.Read(buffer, 0, buffer.Length));
					progress(source.Length == 0 ? 100 : (int)(source.Position * 100 / source.Length));
				}
				while (source.Position < source.Length);
			}
			return 0;
		}

		public void RemoveFiles(string bsDevId, string bsPathsMap)
		{
			Online(bsDevId);
			Raise(h => h.OnRemoveFilesStarted(bsDevId));
			foreach (var path in ReadList(bsPathsMap))
			{
				var local = LocalPath(bsDevId, path);
				int error = File.Exists(local) ? 0 : Directory.Exists(local) ? 0 : Operation.ErrorFileNotFound;
				if (File.Exists(local))
					File.Delete(local);
				else if (Directory.Exists(local))
					Directory.Delete(local, true);
				Raise(h => h.OnFileRemoved(bsDevId, error, path));
			}
			Raise(h => h.OnRemoveFilesFinished(bsDevId, 0));
		}

		public void RenameFile(string bsDevId, string bsPath, string bsNewName)
		{
			Online(bsDevId);
			Raise(h => h.OnRenameFileStarted(bsDevId));
			var local = LocalPath(bsDevId, bsPath);
			var renamed = (bsPath.Contains('/') ? bsPath.Substring(0, bsPath.LastIndexOf('/') + 1) : "") + bsNewName;
			int error = !File.Exists(local) && !Directory.Exists(local) ? Operation.ErrorFileNotFound
				: File.Exists(LocalPath(bsDevId, renamed)) || Directory.Exists(LocalPath(bsDevId, renamed)) ? 183 : 0;
			if (error == 0 && File.Exists(local))
				File.Move(local, LocalPath(bsDevId, renamed));
			else if (error == 0)
				Directory.Move(local, LocalPath(bsDevId, renamed));
			Raise(h => h.OnRenameFileFinished(bsDevId, bsPath, Item(bsDevId, error == 0 ? renamed : bsPath), error));
		}

		public void MakeDir(string bsDevId, string bsParentPath, string bsName)
		{
			Online(bsDevId);
			Raise(h => h.OnMkDirStarted(bsDevId));
			var path = (bsParentPath + "/" + bsName).TrimStart('/');
			int error = !Directory.Exists(LocalPath(bsDevId, bsParentPath)) ? Operation.ErrorPathNotFound : Directory.Exists(LocalPath(bsDevId, path)) ? 183 : 0;
			if (error == 0)
				Directory.CreateDirectory(LocalPath(bsDevId, path));
			Raise(h => h.OnMkDirFinished(bsDevId, bsParentPath, Item(bsDevId, path), error));
		}

		public void AddEventHandler(IDSNetworkDeviceManagerEvents pEventHandler) { _handlers.Add(pEventHandler); }
		public void RemoveEventHandler(IDSNetworkDeviceManagerEvents pEventHandler) { _handlers.Remove(pEventHandler); }
	}
}
