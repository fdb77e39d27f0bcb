/*
 * Code-behind of the licence view; its constructor only loads the XAML.
 */
namespace DotNetCommon.Licensing
{
	public partial class LicenseView
	{
		public LicenseView()
		{
			InitializeComponent();
		}
	}
}
