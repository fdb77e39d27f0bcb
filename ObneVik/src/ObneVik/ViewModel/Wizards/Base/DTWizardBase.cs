using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DotNetCommon.Interfaces;
using DotNetCommon.ViewModel.Wizards.Base;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Base
{
	/// <summary>
	/// A wizard: its pages (made on first use by CreatePages), the current page and the moves between pages. Showing
	/// a page (setting CurrentPage) calls OnShowPage; a move forward sets BaseApp.NextPressed while the next page shows.
	/// </summary>
	public abstract class DTWizardBase : NotifyPropertyChangedObject
	{
		protected WizardPageList pages = new WizardPageList();
		private bool _pagesCreated;
		private WizardPageViewAndModel _currentPage;
		private bool _isCurrentWizardActive;
		private Localizable _wizardNameLocalizable;

		protected DTWizardBase(DTWizardHostBase host, ProjectType type)
		{
			Host = host;
			WizardType = type;
			MoveNextCommand = new RelayCommand(() => MoveToNextPage(true));
			MovePreviousCommand = new RelayCommand(MoveToPreviousPage);
			MoveFirstCommand = new RelayCommand(() => CurrentPage = FirstPage);
			WizardHelpCommand = new RelayCommand(WizardHelp);
			MainWindowCommand = new RelayCommand(() => ObneVik.Utils.EventAggregator.FireHideWizardPanel(this));
			LearnMoreCommand = new RelayCommand(() => BaseApp.LearnMore(FeatureGUID));
		}

		public DTWizardHostBase Host { get; private set; }

		public ProjectType WizardType { get; private set; }

		public ICommand MoveNextCommand { get; private set; }

		public ICommand MovePreviousCommand { get; private set; }

		public ICommand MoveFirstCommand { get; private set; }

		public ICommand WizardHelpCommand { get; private set; }

		/// <summary>The page's main-window button: back to the main window (MainWindowButtonText).</summary>
		public ICommand MainWindowCommand { get; private set; }

		/// <summary>The licence page with the wizard's feature, offered while IsVisibleLearnMoreBtn.</summary>
		public ICommand LearnMoreCommand { get; private set; }

		public IList<WizardPageViewAndModel> Pages
		{
			get
			{
				if (!_pagesCreated)
				{
					CreatePages();
					foreach (WizardPageViewAndModel page in pages)
					{
						page.Model.SetInitialValues();
					}
				}
				return pages;
			}
		}

		public WizardPageViewAndModel FirstPage => Pages.FirstOrDefault();

		/// <summary>The page shown; a wizard shown for the first time shows its first page.</summary>
		public WizardPageViewAndModel CurrentPage
		{
			get
			{
				if (_currentPage == null && Pages.Count > 0)
				{
					CurrentPage = FirstPage;
				}
				return _currentPage;
			}
			set
			{
				if (_currentPage == value)
				{
					return;
				}
				WizardPageViewAndModel oldPage = _currentPage;
				_currentPage = value;
				OnPropertyChanged("CurrentPage");
				if (value != null)
				{
					OnShowPage(value, oldPage);
				}
			}
		}

		public bool IsCurrentWizardActive
		{
			get { return _isCurrentWizardActive; }
			set
			{
				if (_isCurrentWizardActive == value)
				{
					return;
				}
				_isCurrentWizardActive = value;
				OnPropertyChanged("IsCurrentWizardActive");
			}
		}

		public Localizable WizardNameLocalizable
		{
			get { return _wizardNameLocalizable; }
			set
			{
				_wizardNameLocalizable = value;
				OnPropertyChanged("WizardNameLocalizable");
			}
		}

		/// <summary>The owner of the wizard's message boxes.</summary>
		public Window WizardWindow => BaseApp.m_MainWnd;

		public IWizardViewFactory WizardViewFactory => BaseApp.WizardViewFactory;

		/// <summary>The licence feature the wizard needs; null when it needs none.</summary>
		public virtual string FeatureGUID => null;

		public bool IsWizardUnlocked => FeatureGUID == null || DotNetCommon.BaseAppCore.IsFeatureActivated(FeatureGUID);

		public virtual bool FullyUnlocked => false;

		public virtual bool IsVisibleLearnMoreBtn => false;

		/// <summary>The Next text of the page before the progress page; 0 keeps the page's own.</summary>
		public virtual int PreProgressPageNextBtnTextTranslationId => 0;

		/// <summary>True when the wizard's feature is activated; the pages stop before the operation otherwise.</summary>
		public bool CheckFeatureState()
		{
			return IsWizardUnlocked || FullyUnlocked;
		}

		protected virtual void CreatePages()
		{
			_pagesCreated = true;
			pages.Clear();
		}

		public virtual void OnShowPage(WizardPageViewAndModel page)
		{
			page.Model.OnShowPage();
		}

		public virtual void OnShowPage(WizardPageViewAndModel page, WizardPageViewAndModel oldPage)
		{
			if (oldPage != null && oldPage != page)
			{
				oldPage.Model.OnHidePage();
			}
			OnShowPage(page);
		}

		/// <summary>
		/// Checks the current page (unless told not to), then shows the next one with BaseApp.NextPressed set. After a
		/// finished progress page the first page shows again.
		/// </summary>
		public void MoveToNextPage(bool checkPage)
		{
			WizardPageViewAndModel current = CurrentPage ?? FirstPage;
			if (current == null)
			{
				return;
			}
			if (checkPage && (!current.Model.CanMoveToNextPage() || !current.Model.MoveNextPageCommandExecute()))
			{
				return;
			}
			int index = Pages.IndexOf(current);
			if (index + 1 >= Pages.Count && current.Model.ReturnsToFirstPage)
			{
				CurrentPage = FirstPage;
				return;
			}
			BaseApp.NextPressed = true;
			try
			{
				if (index + 1 < Pages.Count)
				{
					CurrentPage = Pages[index + 1];
				}
				else
				{
					// A wizard without a progress page does its operation when its last page is shown with Next.
					OnShowPage(current, current);
				}
			}
			finally
			{
				BaseApp.NextPressed = false;
			}
		}

		public void MoveToPreviousPage()
		{
			WizardPageViewAndModel current = CurrentPage;
			int index = current == null ? -1 : Pages.IndexOf(current);
			if (index > 0 && current.Model.CanMoveToPreviousPage() && current.Model.MovePrevPageCommandExecute())
			{
				CurrentPage = Pages[index - 1];
			}
		}

		/// <summary>False when a page refuses to close (an operation still running).</summary>
		public bool CanClose()
		{
			return !_pagesCreated || pages.All(page => page.Model.CanClose(false));
		}

		public void RefreshCurrentPage()
		{
			if (CurrentPage != null)
			{
				CurrentPage.Model.Refresh();
			}
		}

		protected virtual void WizardHelp()
		{
		}

		public virtual void ClearProject()
		{
		}

		/// <summary>Called when the host drops the wizard.</summary>
		public virtual void Destroy()
		{
			IsCurrentWizardActive = false;
		}
	}
}
