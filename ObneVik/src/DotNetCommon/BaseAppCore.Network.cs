using System.Diagnostics;
using ElriNex;

namespace DotNetCommon
{
	/// <summary>
	/// BaseDSServiceApp's file-transfer members without WPF: the network area's files name them through
	/// `using BaseDSServiceApp = DotNetCommon.BaseAppCore;`, so they also run where there is no PresentationFramework.
	/// </summary>
	public static partial class BaseAppCore
	{
		public static IDSNetworkDeviceManager networkDeviceManager => NetworkDeviceManager;

		/// <summary>Called where a file-transfer call fails with a COM error: the service is gone, which is traced.</summary>
		public static void OnServiceStopped()
		{
			Trace.WriteLine("The file-transfer service stopped answering.");
		}
	}
}
