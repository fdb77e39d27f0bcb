/*
 * A modal window builds its view model from a checking result, binds to it, and closes when the
 * view model raises its close event. Each DoModal method sets a page or mode on the view model,
 * shows the window as a dialog, and then returns the view model's terminate flag. The
 * license-error path opens the dialog only when the view model reports an error to show. The
 * offer-only path sets a flag and then reuses that path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using ObneVik.License.ViewModel;
using Microsoft.Win32;
using ObneVik.License.Common;

namespace ObneVik.License
{
    /// <summary>
    /// Interaction logic for LicenseWizard.xaml
    /// </summary>
    public partial class LicenseWizard : Window
    {
        private LicenseWizardVM _viewModel;

        public LicenseWizard(ref EngineLib.TCheckingResultInfo checkingResultInfo,
            System.Windows.Window owner)
        {
            Owner = owner;
            InitializeComponent();
            Title = "DAEMON Tools Lite";
            _viewModel = new LicenseWizardVM(ref checkingResultInfo);
            // Wiring Close to the view model's event is what lets the view model end the
            // ShowDialog calls below.
            _viewModel.OnClose += new LicenseWizardVM.CloseDelegate(this.Close);
            this.DataContext = _viewModel;
        }

        public bool IsTerminate()
        {
            return _viewModel.IsTerminate();
        }

        public bool DoModalUpdateAvailable()
        {
            _viewModel.ShowWizardPageAction(LicenseWizardActions.UpdateAvailable);
            ShowDialog();
            return _viewModel.IsTerminate();
        }

        public bool DoModalLicenseError()
        {
            // When this returns false, no window appears and the terminate flag is returned as it
            // stands.
            if (_viewModel.ProcessLicenseError())
            {
                ShowDialog();
            }
            return _viewModel.IsTerminate();
        }

        public bool DoModalOfferOnly()
        {
            // The flag is set before delegating, so the license-error path runs with offer-only
            // mode already on.
            _viewModel.OfferOnly = true;
            return DoModalLicenseError();
        }

        public bool DoModalWelcome()
        {
            _viewModel.ShowWelcomePage();
            ShowDialog();
            return _viewModel.IsTerminate();
        }

        public bool DoModalLicenseInfo()
        {
            _viewModel.ShowWizardPageAction(LicenseWizardActions.Info);
            ShowDialog();
            return _viewModel.IsTerminate();
        }
    }
}
