using ElriNex;

namespace DotNetCommon.App
{
	/// <summary>The application base that talks to the bus service: its objects are the ones BaseAppCore holds.</summary>
	public class BaseDSServiceApp : BaseApp
	{
		public static IDSNetworkDeviceManager networkDeviceManager => BaseAppCore.NetworkDeviceManager;

		public static IDSBusService dsBusService => BaseAppCore.BusService;

		public static IDSDeviceManager deviceManager => BaseAppCore.deviceManager;

		/// <summary>Called where a bus-service call fails with a COM error: the service is gone, which is traced.</summary>
		public static void OnServiceStopped()
		{
			BaseAppCore.TraceWrite("The bus service stopped answering.");
		}
	}
}
