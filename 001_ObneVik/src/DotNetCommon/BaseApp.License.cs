using ObneVik.MainWindow;

namespace DotNetCommon
{
	public partial class BaseApp
	{
		public static ObneVik.License.License m_License;

		// The licence reports to the main window, so it is made once the window exists.
		static partial void CreateLicense()
		{
			m_License = new ObneVik.License.License(m_MainWnd as DTLiteMainWindow);
		}
	}
}
