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

		private static eAccessLevel ToLevel(string value)
		{
			int level;
			return int.TryParse(value, out level) ? (eAccessLevel)level : eAccessLevel.alNone;
		}
	}

	/// <summary>A folder of this PC shared with the devices (one entry of TFTParameters.bsSharedFolders).</summary>
	public class SharedFolder
	{
		public string Path { get; set; }
		public string Name { get; set; }
	}
}
