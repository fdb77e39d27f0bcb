namespace DotNetCommon
{
	public static partial class BaseAppCore
	{
		/// <summary>
		/// Starts or stops the tray agent as the settings say (the General page saves UseTrayAgent and Autostart first).
		/// The agent is a program of its own that the repo does not hold, so there is nothing here to start or stop.
		/// </summary>
		public static void UseAgent()
		{
		}

		public static void ShutdownAgent()
		{
		}
	}
}
