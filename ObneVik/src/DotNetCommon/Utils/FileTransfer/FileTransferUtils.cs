using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DotNetCommon.Structs;
using ElriNex;
using FileTransfer;
using JalraLia.NET.Common.Localization;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;
using ObneVik.ViewModel.NetworkDevices.Base;

namespace DotNetCommon.Utils.FileTransfer
{
	/// <summary>
	/// Reads and writes the strings the file-transfer service exchanges: a list is a SerializableMap with "count" and
	/// "0".."n-1", each value the saved map of one entry (a file: Name, Path, RelPath, FormattedPath, Lmd, Size,
	/// IsFolder, and TaskId for a transfer placeholder; a category: name, path, formattedPath, readablePath, type).
	/// Times are milliseconds after 1970-01-01 UTC and are shown in local time.
	/// </summary>
	public static class FileTransferUtils
	{
		private static IEnumerable<SerializableMap> ReadList(string structure)
		{
			var list = new SerializableMap();
			list.LoadMap(structure ?? string.Empty);
			string countText;
			int count;
			if (!list.GetValue("count", out countText) || !int.TryParse(countText, out count))
				yield break;
			for (int i = 0; i < count; i++)
			{
				string itemText;
				if (!list.GetValue(i.ToString(), out itemText))
					continue;
				var item = new SerializableMap();
				item.LoadMap(itemText);
				yield return item;
			}
		}

		private static string Get(SerializableMap map, string key)
		{
			string value;
			return map.GetValue(key, out value) ? value : string.Empty;
		}

		private static ulong GetNumber(SerializableMap map, string key)
		{
			ulong value;
			return ulong.TryParse(Get(map, key), out value) ? value : 0;
		}

		public static DateTime FromUnixMilliseconds(ulong ms)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
		}

		private static BaseNetDeviceFileVM ReadFile(NetDeviceCategory category, SerializableMap map)
		{
			return new BaseNetDeviceFileVM
			{
				CategoryType = category.Type,
				FileName = Get(map, "Name"),
				Path = Get(map, "Path"),
				RelPathWithFilename = Get(map, "RelPath"),
				FormattedPath = Get(map, "FormattedPath"),
				FileSize = GetNumber(map, "Size"),
				LastModDate = FromUnixMilliseconds(GetNumber(map, "Lmd")),
				IsDirectory = Get(map, "IsFolder") == "1"
			};
		}

		/// <summary>
		/// The entries of a folder listing; below the category's root the list starts with the '..' entry, whose Path
		/// is the folder above.
		/// </summary>
		public static List<BaseNetDeviceFileVM> ParseNetDeviceFiles(NetDeviceCategory category, string parent, string structure)
		{
			var files = new List<BaseNetDeviceFileVM>();
			if (!string.IsNullOrEmpty(parent) && parent.TrimEnd('/') != (category.CategoryPath ?? string.Empty).TrimEnd('/'))
			{
				string trimmed = parent.TrimEnd('/');
				int cut = trimmed.LastIndexOf('/');
				files.Add(new BaseNetDeviceFileVM
				{
					IsUp = true,
					IsDirectory = true,
					FileName = "..",
					CategoryType = category.Type,
					Path = cut > 0 ? trimmed.Substring(0, cut) : category.CategoryPath
				});
			}
			files.AddRange(ReadList(structure).Select(map => ReadFile(category, map)));
			return files;
		}

		/// <summary>The entries a starting transfer will create, marked as being sent under their task.</summary>
		public static List<BaseNetDeviceFileVM> ParsePlaceholders(NetDeviceCategory category, string structure)
		{
			var placeholders = new List<BaseNetDeviceFileVM>();
			foreach (SerializableMap map in ReadList(structure))
			{
				BaseNetDeviceFileVM file = ReadFile(category, map);
				file.IsBeingSent = true;
				file.IsBeingTransferred = true;
				int taskId;
				if (int.TryParse(Get(map, "TaskId"), out taskId))
					file.BeingTransferredTaskIds.Add(taskId);
				placeholders.Add(file);
			}
			return placeholders;
		}

		/// <summary>'..' first, then folders, then files; gallery-like categories newest first, the others by name.</summary>
		public static ObservableCollection<BaseNetDeviceFileVM> SortNetworkFiles(eFSCategory type, IEnumerable<BaseNetDeviceFileVM> files)
		{
			var ordered = files.OrderByDescending(f => f.IsUp).ThenByDescending(f => f.IsDirectory);
			ordered = NetDeviceCategory.IsGalleryLikeType(type)
				? ordered.ThenByDescending(f => f.LastModDate)
				: ordered.ThenBy(f => f.FileName, StringComparer.CurrentCultureIgnoreCase);
			return new ObservableCollection<BaseNetDeviceFileVM>(ordered);
		}

		/// <summary>One entry in the form the service reads it (thumbnail and preview queues).</summary>
		public static string GetMapStr(BaseNetDeviceFileVM file)
		{
			var map = new SerializableMap();
			map.AddPair("Name", file.FileName ?? string.Empty);
			map.AddPair("Path", file.Path ?? string.Empty);
			map.AddPair("FormattedPath", file.FormattedPath ?? string.Empty);
			map.AddPair("IsFolder", file.IsDirectory ? "1" : "0");
			string text;
			map.SaveMap(out text);
			return text;
		}

		/// <summary>A list of local paths or device paths in the service's list form.</summary>
		public static string GetPathsMapStr(IEnumerable<string> paths)
		{
			var map = new SerializableMap();
			var list = paths.ToList();
			map.AddPair("count", list.Count.ToString());
			for (int i = 0; i < list.Count; i++)
				map.AddPair(i.ToString(), list[i]);
			string text;
			map.SaveMap(out text);
			return text;
		}

		public static NetDeviceCategory ParseNetworkDeviceCategory(string categoryMap, NetworkDevice device)
		{
			var map = new SerializableMap();
			map.LoadMap(categoryMap ?? string.Empty);
			int type;
			int.TryParse(Get(map, "type"), out type);
			var category = new NetDeviceCategory(device)
			{
				Name = new Localizable(Get(map, "name")),
				CategoryPath = Get(map, "path"),
				CategoryFormattedPath = Get(map, "formattedPath"),
				CategoryReadablePath = Get(map, "readablePath"),
				Type = (eFSCategory)type
			};
			category.OpenedPath = new NetworkDevicePath(Get(map, "name"), category.CategoryPath, category.CategoryFormattedPath);
			return category;
		}

		/// <summary>The network backup tasks of GetBackupTasks(), in the service's list form.</summary>
		public static TBackupTaskInfo[] ParseBackupTasks(string tasks)
		{
			return ReadList(tasks).Select(map => new TBackupTaskInfo
			{
				baseInfo = new TBackupTaskBaseInfo { bsId = Get(map, "id"), bsSourceDevId = Get(map, "sourceDevId"), bsDestDevId = Get(map, "destDevId") },
				bsName = Get(map, "name"),
				bsSource = Get(map, "source"),
				bsDestination = Get(map, "destination"),
				bsConnDeviceInfo = Get(map, "connDeviceInfo"),
				creationTime = GetNumber(map, "creationTime"),
				every = GetNumber(map, "every"),
				lastSuccTimeBackup = GetNumber(map, "lastSuccTime"),
				lastTryTimeBackup = GetNumber(map, "lastTryTime"),
				lastStatusErr = (int)GetNumber(map, "lastStatusErr"),
				isStartAfterSave = (int)GetNumber(map, "isStartAfterSave"),
				devType = (int)GetNumber(map, "devType")
			}).ToArray();
		}

		/// <summary>The next start of a task: its last try (or its creation) plus its period, in local time.</summary>
		public static DateTime GetBackupTaskStartDate(TBackupTaskInfo task)
		{
			ulong from = task.lastTryTimeBackup != 0 ? task.lastTryTimeBackup : task.creationTime;
			return FromUnixMilliseconds(from + task.every);
		}
	}
}
