using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.View.SecondaryWindows;

namespace ObneVik.ViewModel.Wizards.Base
{
	/// <summary>
	/// A wizard page's model: the page's name, its error, the rules for moving on and back, the texts and states of
	/// the wizard buttons. Members of WPF types are not virtual and keep their values as object (a page answers its
	/// button visibilities through the Is*Visible members), so that page models also load where WPF is absent.
	/// </summary>
	public class DTWizardPageBaseVM : NotifyPropertyChangedObject
	{
		protected Localizable _nextButtonText = new Localizable();
		protected Localizable _previousButtonText = new Localizable();
		protected Localizable _mainWindowButtonText = new Localizable();
		private object _errorMessageImage;
		private DTWizardPageBaseVM _linkedViewModelVM;
		private bool _currentPlannedOperationFinished;
		private bool _firstStepEnabled = true;
		private bool _closeEnabled = true;
		// A new page adds its result to the image catalog as the general preference says (on when never set).
		private bool _isAddToICEnabled = DotNetCommon.Utils.Settings.GetBool(DotNetCommon.Utils.SettingsOption.AddToIC, true);
		private string _pathInIC = "";

		public DTWizardPageBaseVM(DTWizardBase wizard)
		{
			Wizard = wizard;
			PageName = new Localizable();
			ErrorText = new Localizable();
			ErrorDescription = new Localizable();
			CurrDispatcher = Dispatcher.CurrentDispatcher;
		}

		public DTWizardBase Wizard { get; private set; }

		public Dispatcher CurrDispatcher { get; private set; }

		public Localizable PageName { get; private set; }

		public Localizable ErrorText { get; private set; }

		public Localizable ErrorDescription { get; private set; }

		public MessageBoxImage ErrorMessageImage
		{
			get { return _errorMessageImage == null ? MessageBoxImage.None : (MessageBoxImage)_errorMessageImage; }
			set
			{
				_errorMessageImage = value;
				OnPropertyChanged("ErrorMessageImage");
			}
		}

		/// <summary>A page whose rules are checked with this one (CanMoveToNextPage) and which shows beside it.</summary>
		public DTWizardPageBaseVM LinkedViewModelVM
		{
			get { return _linkedViewModelVM; }
			set
			{
				_linkedViewModelVM = value;
				if (value != null)
				{
					value.LinkedParentVM = this;
				}
				OnPropertyChanged("LinkedViewModelVM");
			}
		}

		public DTWizardPageBaseVM LinkedParentVM { get; private set; }

		/// <summary>Asks the page's rules again; setting it only announces that they may have changed.</summary>
		public bool NextIsEnabled
		{
			get { return CanMoveToNextPage(false, true); }
			set { OnPropertyChanged("NextIsEnabled"); }
		}

		public bool CurrentPlannedOperationFinished
		{
			get { return _currentPlannedOperationFinished; }
			set
			{
				_currentPlannedOperationFinished = value;
				OnPropertyChanged("CurrentPlannedOperationFinished");
			}
		}

		public bool FirstStepEnabled
		{
			get { return _firstStepEnabled; }
			set
			{
				_firstStepEnabled = value;
				OnPropertyChanged("FirstStepEnabled");
			}
		}

		public bool CloseEnabled
		{
			get { return _closeEnabled; }
			set
			{
				_closeEnabled = value;
				OnPropertyChanged("CloseEnabled");
			}
		}

		/// <summary>Whether the page's result is added to the image catalog (the pages with that choice bind it).</summary>
		public bool IsAddToICEnabled
		{
			get { return _isAddToICEnabled; }
			set
			{
				_isAddToICEnabled = value;
				OnPropertyChanged("IsAddToICEnabled");
			}
		}

		/// <summary>The image catalog folder a page's result joins (its path as shown, and the folder's item).</summary>
		public string PathInIC
		{
			get { return _pathInIC; }
			set
			{
				_pathInIC = value;
				OnPropertyChanged("PathInIC");
			}
		}

		public ICFolderItem FolderItemInIc { get; set; }

		public Localizable NextButtonText => _nextButtonText;

		public Localizable PreviousButtonText => _previousButtonText;

		public Localizable MainWindowButtonText => _mainWindowButtonText;

		public Visibility NextButtonVisibility => IsNextButtonVisible ? Visibility.Visible : Visibility.Collapsed;

		public Visibility PreviousButtonVisibility => IsPreviousButtonVisible ? Visibility.Visible : Visibility.Collapsed;

		public Visibility MainWindowButtonVisibility => IsMainWindowButtonVisible ? Visibility.Visible : Visibility.Collapsed;

		public Visibility ReopenWizardButtonVisibility => IsReopenWizardButtonVisible ? Visibility.Visible : Visibility.Collapsed;

		public Style NextButtonStyle => NextButtonStyleKey == null ? null : Application.Current.TryFindResource(NextButtonStyleKey) as Style;

		protected virtual bool IsNextButtonVisible => true;

		protected virtual bool IsPreviousButtonVisible => Wizard.Pages.IndexOf(Wizard.CurrentPage) > 0;

		protected virtual bool IsMainWindowButtonVisible => true;

		protected virtual bool IsReopenWizardButtonVisible => false;

		/// <summary>The resource key of the Next button's style; null for the default style.</summary>
		protected virtual string NextButtonStyleKey => null;

		public virtual bool NextButtonUacRequired => false;

		/// <summary>True for a last page after which Next starts the wizard again (the progress page).</summary>
		public virtual bool ReturnsToFirstPage => false;

		public virtual void OnShowPage()
		{
			SetNextButtonText();
			SetPreviousButtonText();
			SetMainWindowButtonText();
			OnPropertyChanged("NextIsEnabled");
		}

		public virtual void OnHidePage()
		{
		}

		public virtual bool CanClose(bool silent)
		{
			return true;
		}

		/// <summary>True when the page's values allow the next page; the linked page is asked too.</summary>
		public virtual bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
		{
			if (resetErrorState)
			{
				ErrorText.TranslationId = 0;
				ErrorDescription.TranslationId = 0;
			}
			if (notifyLinkedModel && LinkedViewModelVM != null)
			{
				return LinkedViewModelVM.CanMoveToNextPage(resetErrorState, false);
			}
			return true;
		}

		public virtual bool CanMoveToPreviousPage()
		{
			return true;
		}

		public virtual bool MoveNextPageCommandExecute()
		{
			return true;
		}

		public virtual bool MovePrevPageCommandExecute()
		{
			return true;
		}

		public virtual void Refresh()
		{
		}

		/// <summary>The page before the last (progress) page shows the wizard's own Next text.</summary>
		public virtual void SetNextButtonText()
		{
			IList<WizardPageViewAndModel> pages = Wizard.Pages;
			int index = -1;
			for (int i = 0; i < pages.Count; i++)
			{
				if (pages[i].Model == this)
				{
					index = i;
				}
			}
			if (index >= 0 && index == pages.Count - 2 && Wizard.PreProgressPageNextBtnTextTranslationId != 0)
			{
				_nextButtonText.TranslationId = Wizard.PreProgressPageNextBtnTextTranslationId;
			}
		}

		protected virtual void SetPreviousButtonText()
		{
		}

		protected virtual void SetMainWindowButtonText()
		{
		}

		public virtual void SetInitialValues()
		{
		}

		protected virtual void LoadFieldStates()
		{
		}

		public virtual void SaveFieldStates()
		{
		}

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
