/*
 * The licence wizard's state: the licence info its pages share, the page shown and the pages
 * before it. Pages ask for a page, Back or Close through their showWizardPageAction event.
 */
using System.Collections.Generic;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.License.ViewModel;

namespace ObneVik.License.Common
{
    /// <summary>
    /// Setting CurrentPage raises PropertyChanged for it, so a view bound to it swaps pages, while
    /// _previousPages holds the Back history.
    /// </summary>
    public class LicenseWizardVM : NotifyPropertyChangedObject
    {
        public delegate void CloseDelegate();
        /// <summary>
        /// Raised only by a Close action; CurrentPage and the history are left as they were.
        /// </summary>
        public event CloseDelegate OnClose;

        private readonly LicenseInfo _licenseInfo;
        /// <summary>
        /// A page is pushed here whenever a new page replaces a non-null current page, and Back
        /// pops it; nothing in this class clears the stack.
        /// </summary>
        private readonly Stack<object> _previousPages = new Stack<object>();
        private object _currentPage;

        /// <summary>
        /// The constructor only reads the result, and LicenseInfo copies its fields into
        /// properties, so later changes to the caller's value are not seen.
        /// </summary>
        public LicenseWizardVM(ref TCheckingResultInfo checkingResultInfo)
        {
            _licenseInfo = new LicenseInfo(checkingResultInfo);
        }

        /// <summary>
        /// When set, ProcessLicenseError opens the offer page directly if offer HTML is present,
        /// skipping LicensePage's own routing.
        /// </summary>
        public bool OfferOnly { get; set; }

        public object CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// The program is to close when the wizard ends on a result that leaves it without a licence.
        /// </summary>
        public bool IsTerminate()
        {
            // This reads the result captured at construction; for example, lcrTrialExpired gives
            // true and lcrTrialWarning gives false.
            return _licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrNotActivated
                || _licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrTrialExpired
                || _licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrInvalidLicense;
        }

        /// <summary>True when the result's page selection chose a page to show.</summary>
        public bool ProcessLicenseError()
        {
            // If OfferOnly is false or OfferHtml is empty, the choice falls through to the router
            // below.
            if (OfferOnly && !string.IsNullOrEmpty(_licenseInfo.OfferHtml))
            {
                ShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
                return true;
            }
            // The router is a LicensePage used only to choose the first page, and it is never
            // assigned to CurrentPage; its request comes back through ShowWizardPageAction.
            LicensePage router = new LicensePage(_licenseInfo);
            router.showWizardPageAction += ShowWizardPageAction;
            return router.CheckLicenseError();
        }

        public void ShowWelcomePage()
        {
            // A trial licence gets the trial welcome page, and every other licence type gets the
            // not-activated one.
            ShowWizardPageAction(_licenseInfo.LicenseType == LicenseType.ltTrial ? LicenseWizardActions.WelcomeTrialPage : LicenseWizardActions.WelcomeNotActivatedPage);
        }

        public void ShowWizardPageAction(LicenseWizardActions action)
        {
            if (action == LicenseWizardActions.Close)
            {
                OnClose?.Invoke();
                return;
            }
            if (action == LicenseWizardActions.Back)
            {
                // Back with an empty history does nothing; the page being left is not saved, so it
                // cannot be returned to.
                if (_previousPages.Count > 0)
                    CurrentPage = _previousPages.Pop();
                return;
            }
            LicensePage page = CreatePage(action);
            // Each new page is subscribed once, so its requests re-enter this method, and a page
            // restored by Back keeps that subscription.
            page.showWizardPageAction += ShowWizardPageAction;
            // The first page is not pushed because the current page is still null, so Welcome then
            // EnterSerial then Back returns to Welcome, and a second Back does nothing.
            if (_currentPage != null)
                _previousPages.Push(_currentPage);
            CurrentPage = page;
        }

        private LicensePage CreatePage(LicenseWizardActions action)
        {
            switch (action)
            {
                case LicenseWizardActions.Info: return new LicenseInfoPageVM(_licenseInfo);
                case LicenseWizardActions.LicensePaidUnchecked: return new LicensePaidUncheckedPageVM(_licenseInfo);
                case LicenseWizardActions.LicenseTrialUnchecked: return new LicenseTrialUncheckedPageVM(_licenseInfo);
                case LicenseWizardActions.LicenseErrorWithOffer: return new LicenseErrorWithOfferPageVM(_licenseInfo);
                case LicenseWizardActions.LicenseTrialWarning: return new LicenseTrialWarningPageVM(_licenseInfo);
                case LicenseWizardActions.LicenseTrialExpired: return new LicenseTrialExpiredPageVM(_licenseInfo);
                case LicenseWizardActions.LicenseTryExpired: return new LicenseTryExpiredPageVM(_licenseInfo);
                case LicenseWizardActions.WelcomeNotActivatedPage: return new LicenseWelcomeNotActivatedPageVM(_licenseInfo);
                case LicenseWizardActions.WelcomeTrialPage: return new LicenseWelcomeTrialPageVM(_licenseInfo);
                case LicenseWizardActions.EnterSerial: return new LicenseEnterSerialPageVM(_licenseInfo);
                case LicenseWizardActions.UpdateAvailable: return new LicenseUpdateAvailablePageVM(_licenseInfo);
                // Every action without its own case, Close and Back aside, ends on the finish
                // page.
                default: return new LicenseFinishPageVM(_licenseInfo);
            }
        }
    }
}
