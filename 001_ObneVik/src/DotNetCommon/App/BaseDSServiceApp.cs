using ElriNex;

namespace DotNetCommon.App
{
	/// <summary>The application base that talks to the bus service: its objects are the ones BaseAppCore holds.</summary>
	public class BaseDSServiceApp : BaseApp
	{
		public static IDSNetworkDeviceManager networkDeviceManager => BaseAppCore.NetworkDeviceManager;

		/// <summary>Called where a bus-service call fails with a COM error: the service is gone, which is traced.</summary>
		public static void OnServiceStopped()
		{
			TraceWrite("The bus service stopped answering.");
		}
	}
}
