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
	}

	/// <summary>A folder of this PC shared with the devices (one entry of TFTParameters.bsSharedFolders).</summary>
	public class SharedFolder
	{
		public string Path { get; set; }
		public string Name { get; set; }
	}
}
