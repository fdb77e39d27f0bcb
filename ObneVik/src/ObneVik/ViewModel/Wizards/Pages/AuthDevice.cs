using System;
using System.Collections.Generic;
using System.Linq;
using DotNetCommon.Utils;
using FileTransfer;

namespace ObneVik.ViewModel.Wizards.Pages
{
	/// <summary>
	/// A device allowed to reach this PC, with its permission to browse it and to send files to it
	/// (one entry of TFTParameters.bsDevicesAuth: id -> name, "bal", "tal").
	/// </summary>
	public class AuthDevice
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public eAccessLevel BrowseAccessLevel { get; set; }
		public eAccessLevel TransferAccessLevel { get; set; }

		/// <summary>The devices of a saved bsDevicesAuth map (an unreadable level reads alNone).</summary>
		public static List<AuthDevice> ParseList(string devicesAuth)
		{
			var devices = new SerializableMap();
			devices.LoadMap(devicesAuth ?? string.Empty);
			return devices.GetMap().Select(kvp =>
			{
				var details = new SerializableMap();
				details.LoadMap(kvp.Value);
				string name, bal, tal;
				details.GetValue("name", out name);
				details.GetValue("bal", out bal);
				details.GetValue("tal", out tal);
				return new AuthDevice { Id = kvp.Key, Name = name, BrowseAccessLevel = ToLevel(bal), TransferAccessLevel = ToLevel(tal) };
			}).ToList();
		}

		public static string SaveList(IEnumerable<AuthDevice> list)
		{
			var devices = new SerializableMap();
			foreach (AuthDevice device in list)
			{
				var details = new SerializableMap();
				details.AddPair("name", device.Name ?? string.Empty);
				details.AddPair("bal", ((int)device.BrowseAccessLevel).ToString());
				details.AddPair("tal", ((int)device.TransferAccessLevel).ToString());
				string text;
				details.SaveMap(out text);
				devices.AddPair(device.Id, text);
			}
			string result;
			devices.SaveMap(out result);
			return result;
		}

		private static eAccessLevel ToLevel(string value)
		{
			int level;
			return int.TryParse(value, out level) ? (eAccessLevel)level : eAccessLevel.alNone;
		}
	}

	/// <summary>A folder of this PC shared with the devices (TFTParameters.bsSharedFolders: a map path -> name).</summary>
	public class SharedFolder
	{
		public string Path { get; set; }
		public string Name { get; set; }

		public static List<SharedFolder> ParseList(string sharedFolders)
		{
			var map = new SerializableMap();
			map.LoadMap(sharedFolders ?? string.Empty);
			return map.GetMap().Select(kvp => new SharedFolder { Path = kvp.Key, Name = kvp.Value }).ToList();
		}

		public static string SaveList(IEnumerable<SharedFolder> list)
		{
			var map = new SerializableMap();
			foreach (SharedFolder folder in list)
				map.AddPair(folder.Path, folder.Name ?? string.Empty);
			string result;
			map.SaveMap(out result);
			return result;
		}
	}
}
