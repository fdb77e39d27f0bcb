using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
	/// <summary>
	/// Interaction logic for WizardPageName.xaml
	/// </summary>
	public partial class WizardPageName : UserControl
	{
		public WizardPageName()
		{
			InitializeComponent();
		}

	}
}
