/*
 * Base view model for the license wizard pages. It wraps a shared LicenseInfo and exposes a
 * header, a paid flag and pass-through properties for binding. Its commands raise
 * showWizardPageAction with a LicenseWizardActions value, which the wizard handles to switch pages
 * or close. Subclasses override RefreshLicenseInfo, which runs again each time OnShowPage is
 * called. The check-activation command queries the engine again and sends any error through
 * CheckLicenseError, which maps each checking result to a page.
 */
using System.ComponentModel;
using System.Text;
using ObneVik.ViewModel;
using ObneVik.Utils;
using System.Windows.Input;
using ObneVik.View.SecondaryWindows;
using System.Windows;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.License.ViewModel
{
    class LicensePage : NotifyPropertyChangedObject
    {
        public delegate void ShowWizardPageAction(LicenseWizardActions action);
        /// <summary>
        /// Raised for every navigation request from the page's commands and from CheckLicenseError;
        /// the owning wizard subscribes to it.
        /// </summary>
        public event ShowWizardPageAction showWizardPageAction;

        protected LicenseInfo _licenseInfo;

        private string _header;
        private bool _isPaidLicense;

        #region Constructor

        public LicensePage(LicenseInfo licenseInfo)
        {
            _licenseInfo = licenseInfo;
            // This call is virtual, so a subclass override runs here before the subclass
            // constructor body has executed.
            RefreshLicenseInfo();
            this.IsPaidLicense = (_licenseInfo.LicenseType == EngineLib.LicenseType.ltPaid);
        }

        #endregion Constructor

        /// <summary>
        /// Picks the header text and the paid flag from the license type: paid shows the activated
        /// header, and any other type shows the trial information header.
        /// </summary>
        protected virtual void RefreshLicenseInfo()
        {
            if (_licenseInfo.LicenseType == EngineLib.LicenseType.ltPaid)
            {
                this.Header = Localization.GetString(LocalizationStrings.FIELD_ACTIVATED_LICENSE);
                this.IsPaidLicense = true;
            }
            else
            {
                this.IsPaidLicense = false;
                this.Header = Localization.GetString(LocalizationStrings.FIELD_TRIAL_LICENSE_INFORMATION);
            }
        }

        public virtual void OnShowPage()
        {
            RefreshLicenseInfo();
        }

        #region Properties

        public string Header
        {
            get { return _header; }
            set
            {
                // Change notification is raised only when the value actually changes; the same
                // applies to IsPaidLicense.
                if (value == _header) { return; }
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public bool IsPaidLicense
        {
            get { return _isPaidLicense; }
            set
            {
                if (value == _isPaidLicense) { return; }
                _isPaidLicense = value;
                OnPropertyChanged("IsPaidLicense");
            }
        }

        /// <summary>
        /// Only the link text decides whether the link is shown; the URL is not checked.
        /// </summary>
        public bool IsAdditionalLinkExist { get { return !string.IsNullOrEmpty(_licenseInfo.AdditionalLinkText); } }
        public string AdditionalLinkUrl { get { return _licenseInfo.AdditionalLinkUrl; } }
        public string AdditionalLinkText { get { return _licenseInfo.AdditionalLinkText; } }
        public string Serial { get { return _licenseInfo.Serial; } }
        public string HardwareId { get { return _licenseInfo.HardwareId; } }


        #endregion Properties

        #region Commands

        private void OnActivateCommand()
        {
            showWizardPageAction(LicenseWizardActions.EnterSerial);
        }

        private RelayCommand _activateCommand;
        public ICommand ActivateCommand
        {
            get
            {
                // Commands are created lazily on first access and then reused.
                return _activateCommand ?? (_activateCommand = new RelayCommand(OnActivateCommand));
            }
        }

        /// <summary>
        /// Buying opens the shop page in the browser and then moves the wizard to serial entry.
        /// </summary>
        private void OnBuyAndActivateCommand()
        {
            OnBuyCommand();
            OnActivateCommand();
        }

        /// <summary>
        /// Virtual so a page can supply a different purchase address; BuyUrl calls it on every
        /// read.
        /// </summary>
        public virtual string GetBuyUrl()
        {
            return "http://www.shop.example/cart/buy_check?abbr=dtLite&for_personal_use=true";
        }

        public string BuyUrl
        {
            get
            {
                return GetBuyUrl();
            }
        }

        private RelayCommand _buyCommand;
        public ICommand BuyCommand
        {
            get
            {
                return _buyCommand ?? (_buyCommand = new RelayCommand(OnBuyAndActivateCommand));
            }
        }

        private void OnBuyCommand()
        {
            EngineHelper.GoUrl(BuyUrl);
        }

        private RelayCommand _buyNowCommand;
        public ICommand BuyNowCommand
        {
            get
            {
                return _buyNowCommand ?? (_buyNowCommand = new RelayCommand(OnBuyCommand));
            }
        }

        private void OnCloseCommand()
        {
            showWizardPageAction(LicenseWizardActions.Close);
        }

        private RelayCommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(OnCloseCommand));
            }
        }


        private void OnBackCommand()
        {
            showWizardPageAction(LicenseWizardActions.Back);
        }

        private RelayCommand _backCommand;
        public ICommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new RelayCommand(OnBackCommand));
            }
        }

        /// <summary>
        /// Runs the activation check again and reloads the shared LicenseInfo from the result. A
        /// clean result refreshes the page and then either shows the offer page, when offer HTML is
        /// present, or closes the wizard; otherwise CheckLicenseError picks the page.
        /// </summary>
        private void OnCheckActivationCommand()
        {
            EngineLib.TCheckingResultInfo checkingResultInfo;
            BaseApp.daemonEngine.CheckActivation(0, 1, out checkingResultInfo);
            _licenseInfo.GetLicenseInfo(checkingResultInfo);
            if (_licenseInfo.IsCheckActivationClean())
            {
                RefreshLicenseInfo();
                if (!string.IsNullOrEmpty(_licenseInfo.OfferHtml))
                    OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
                else
                    OnShowWizardPageAction(LicenseWizardActions.Close);
            }
            else
                CheckLicenseError();
        }

        private RelayCommand _checkActivationCommand;
        public ICommand CheckActivationCommand
        {
            get
            {
                return _checkActivationCommand ?? (_checkActivationCommand = new RelayCommand(OnCheckActivationCommand));
            }
        }

        protected void OnShowWizardPageAction(LicenseWizardActions wizardActions)
        {
            showWizardPageAction(wizardActions);
        }

        /// <summary>
        /// Maps the checking result to a page in priority order and returns true when a page action
        /// was raised. A connection error, or an unhandled result other than an invalid license,
        /// only shows a message box and returns false. For example, lcrTrialExpired with
        /// PaidMajorVersion 9 and no offer HTML skips the first two branches and reaches the
        /// trial-expired branch.
        /// </summary>
        public bool CheckLicenseError()
        {
            if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrTrialExpired
                && _licenseInfo.PaidMajorVersion >= 10)
            {
                OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
                return true;
            }
            else
                if (!string.IsNullOrEmpty(_licenseInfo.OfferHtml))
                {
                    OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
                    return true;
                }
                else
                    if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrNotActivated)
                    {
                        OnShowWizardPageAction(LicenseWizardActions.WelcomeNotActivatedPage);
                        return true;
                    }
                    else
                        if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrTrialExpired)
                        {
                            // The flag chooses between the two expired pages.
                            if (_licenseInfo.IsTryUpdateVersion)
                                OnShowWizardPageAction(LicenseWizardActions.LicenseTryExpired);
                            else OnShowWizardPageAction(LicenseWizardActions.LicenseTrialExpired);
                            return true;
                        }
                        else
                            if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrTrialWarning)
                            {
                                OnShowWizardPageAction(LicenseWizardActions.LicenseTrialWarning);
                                return true;
                            }
                            else
                                if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrUncheckedWarning)
                                {
                                    OnShowWizardPageAction(LicenseWizardActions.LicensePaidUnchecked);
                                    return true;
                                }
                                else
                                    if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrUncheckedTimeout)
                                    {
                                        // A timed-out unchecked state goes to the paid or trial
                                        // unchecked page depending on the license type.
                                        if (_licenseInfo.LicenseType == EngineLib.LicenseType.ltPaid)
    									    OnShowWizardPageAction(LicenseWizardActions.LicensePaidUnchecked);
                                        else 
									        OnShowWizardPageAction(LicenseWizardActions.LicenseTrialUnchecked);
                                    return true;
                                    }
                                    else
                                        if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrConnectionError)
                                        {
                                            DTMessageBox.Show(Localization.GetString(LocalizationStrings.MSG_CANNOT_CHECK_STATUS), MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                        else
                                        {
                                            // The engine message, when present, is shown before
                                            // deciding whether an invalid license leads back to
                                            // serial entry.
                                            if (!string.IsNullOrEmpty(_licenseInfo.Message))
                                                DTMessageBox.Show(_licenseInfo.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                                            if (_licenseInfo.CheckLicenseResult == EngineLib.TLicenseCheckingResult.lcrInvalidLicense)
                                            {
                                                OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
                                                return true;
                                            }
                                        }
            return false;
        }

        #endregion Commands
    }
}
