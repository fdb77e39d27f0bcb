/*
 * Adds the licence page to the main window view model: ShowLicenseCommand, created on first use,
 * puts the one LicenseViewModel instance into CurrentContent.
 */
using System.Windows.Input;
using DotNetCommon.Licensing;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon
{
	public partial class BaseMainWindowVM
	{
		private RelayCommand _showLicenseCommand;

		public LicenseViewModel LicenseViewModel { get; } = new LicenseViewModel();

		public ICommand ShowLicenseCommand => _showLicenseCommand ?? (_showLicenseCommand = new RelayCommand(ShowLicense));

		protected virtual void ShowLicense()
		{
			CurrentContent = LicenseViewModel;
		}
	}
}
