namespace DotNetCommon.Utils.FileTransfer
{
	/// <summary>
	/// A folder on a network device: its name, the service's path of it (Uri) and the path as the user reads it.
	/// </summary>
	public class NetworkDevicePath
	{
		public NetworkDevicePath(string name, string path, string formattedPath)
		{
			Name = name;
			Uri = path;
			FormattedPath = formattedPath;
		}

		public string Name { get; private set; }
		public string Uri { get; private set; }
		public string FormattedPath { get; private set; }
	}

	/// <summary>
	/// Codes the file-transfer service answers a failed device discovery with (OnDeviceNotFound).
	/// </summary>
	public static class DTNetSrvDefines
	{
		public enum TSD_ERROR_CODE : uint
		{
			TSD_NET_CANT_CONNECT = 10061,
			TSD_NET_NETWORK_SERVICE_NOT_FOUND = 2,
			TSD_NET_SERVICE_INITIALIZATION_FAILURE = 3
		}
	}
}
