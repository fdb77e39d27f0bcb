using System.Windows.Input;
using ObneVik.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon
{
	/// <summary>The main window's view model base: what fills the window (CurrentContent), the wizard host and (BaseMainWindowVM.License.cs) the licence page.</summary>
	public partial class BaseMainWindowVM : NotifyPropertyChangedObject
	{
		private object _currentContent;
		private RelayCommand _hideWizardCommand;

		public DTWizardHostBase WizardHost { get; set; }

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

		public void ShowWizard()
		{
			CurrentContent = WizardContainerControl;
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
