using ObneVik.MainWindow;

namespace DotNetCommon
{
	public static partial class BaseAppCore
	{
		// Held as object, so that this class loads without PresentationFramework.
		private static object _license;

		public static ObneVik.License.License m_License
		{
			get { return (ObneVik.License.License)_license; }
			set { _license = value; }
		}

		// The licence reports to the main window, so it is made once the window exists.
		static partial void CreateLicense()
		{
			m_License = new ObneVik.License.License(m_MainWnd as DTLiteMainWindow);
		}
	}
}
