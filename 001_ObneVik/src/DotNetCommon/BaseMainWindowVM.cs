using System.Windows.Input;
using DotNetCommon.Licensing;
using ObneVik.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon
{
	/// <summary>The main window's view model base: what fills the window (CurrentContent), the wizard host and the licence page.</summary>
	public class BaseMainWindowVM : NotifyPropertyChangedObject
	{
		private object _currentContent;
		private RelayCommand _hideWizardCommand;
		private RelayCommand _showLicenseCommand;

		public DTWizardHostBase WizardHost { get; set; }

		public LicenseViewModel LicenseViewModel { get; } = new LicenseViewModel();

		/// <summary>The view that shows the current wizard.</summary>
		public object WizardContainerControl { get; set; }

		public bool IsWizardPanelShown => _currentContent != null && _currentContent == WizardContainerControl;

		/// <summary>OnBeforeMainContentChanged fires before the content is replaced, so the page being left can close.</summary>
		public object CurrentContent
		{
			get { return _currentContent; }
			set
			{
				if (_currentContent == value)
				{
					return;
				}
				EventAggregator.FireBeforeMainContentChanged();
				_currentContent = value;
				OnPropertyChanged("CurrentContent");
				OnPropertyChanged("IsWizardPanelShown");
			}
		}

		public ICommand HideWizardCommand => _hideWizardCommand ?? (_hideWizardCommand = new RelayCommand(HideWizardCmdExec));

		public ICommand ShowLicenseCommand => _showLicenseCommand ?? (_showLicenseCommand = new RelayCommand(ShowLicense));

		public void ShowWizard()
		{
			CurrentContent = WizardContainerControl;
		}

		protected virtual void ShowLicense()
		{
			CurrentContent = LicenseViewModel;
		}

		protected virtual void HideWizardCmdExec()
		{
		}

		public virtual void SetFirstMainPage()
		{
		}

		protected virtual void Refresh()
		{
		}
	}
}
