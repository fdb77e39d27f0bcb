using ElriNex;

namespace DotNetCommon
{
	public static partial class BaseAppCore
	{
		/// <summary>
		/// The bus service and its network-device manager. How the program activates them on Windows is not in the repo,
		/// so the start keeps what was handed in; null reads as a service that is not started.
		/// </summary>
		public static IDSBusService BusService;

		public static IDSNetworkDeviceManager NetworkDeviceManager;

		public static IDSBusService dsBusService => BusService;

		public static IDSDeviceManager deviceManager => BusService?.DeviceManager;
	}
}
