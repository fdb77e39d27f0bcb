/*
 * Runs the license and update checks for the host window in two ways: synchronously through the
 * engine's CheckActivation, or asynchronously through two native exports. The exports take the
 * window handle, the engine and unmanaged pointers to managed callbacks. The async paths show the
 * static wait dialog first. The native side then calls the end-command handler and a result
 * handler, and the result handlers move onto the window's dispatcher. There they close the wait
 * dialog, refresh the license view model and pick a dialog. A success with a newer version opens
 * the update wizard, a corrupted application closes the window, and other failures open the
 * license error wizard, whose result can also close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Interop;
using System.Text;
using EngineLib;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ObneVik.MainWindow;

namespace ObneVik.License
{
    public class License
    {
        private DTLiteMainWindow _hostWindow;

        /// <summary>Run on the window's dispatcher before a licence or update result is handled.</summary>
        public Action PreCheckActivationResult;
        public Action PreEndCheckUpdate;

        /// <summary>
        /// Cdecl delegate types whose instances are passed to native code as raw function pointers,
        /// so their signatures must match what the native side calls.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CheckLicenseResult(ref EngineLib.TCheckingResultInfo result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ResultUpdateCommandDelegate(ref EngineLib.TCheckingResultInfo result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void EndCommandDelegate();

        /// <summary>
        /// Holding the delegate instances in fields keeps them reachable for as long as this object
        /// lives, which the function pointers handed to native code rely on; each is created once
        /// and reused on later calls.
        /// </summary>
        protected EndCommandDelegate endCommandEventEvent = null;
        protected ResultUpdateCommandDelegate resultCommand = null;

        CheckLicenseResult checkLicense = null;

        [DllImport("DTCommonRes.dll", EntryPoint = "CheckLicenseOwnWaitCommand")]
        static extern void CheckLicenseOwnWaitCommand(IntPtr Handle, EngineLib.IDaemonProEngine pDaemonEngine, IntPtr nOnEndCommandEvent, IntPtr CheckLicenseDelegate);

        [DllImport("DTCommonRes.dll", EntryPoint = "CheckForUpdateCommandAsync")]
        static extern void CheckForUpdateCommandAsync(IntPtr Handle, EngineLib.IDaemonProEngine pDaemonEngine, IntPtr nOnEndCommandEvent, IntPtr nOnCommandResult);

        public License(DTLiteMainWindow hostWindow)
        {
            _hostWindow = hostWindow;
        }

        /// <summary>
        /// Native callback for the asynchronous license check; it can arrive off the UI thread, so
        /// the work is marshalled with a synchronous Invoke that blocks the caller until the
        /// dialogs opened inside have closed.
        /// </summary>
        public void OnCheckLicenseResult(ref EngineLib.TCheckingResultInfo result)
        {
            // The ref parameter is copied into a local because C# does not let an anonymous method
            // capture a ref parameter.
            EngineLib.TCheckingResultInfo result1 = result;
            _hostWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                WaitDialog.TryCloseWaitDialog();
                CheckActivationResult(result1);
                _hostWindow.UpdateLicense();
            }));
        }

        public void CheckLicenseAsync()
        {
            if (checkLicense == null)
                    checkLicense = OnCheckLicenseResult;
            IntPtr checkLicenseAddress = new IntPtr(Marshal.GetFunctionPointerForDelegate(checkLicense).ToInt64());

            if (endCommandEventEvent == null)
                    endCommandEventEvent = OnEndCommandEvent;
            IntPtr endCommandDelegateFuncAddress = new IntPtr(Marshal.GetFunctionPointerForDelegate(endCommandEventEvent).ToInt64());

            WindowInteropHelper wih = new WindowInteropHelper(_hostWindow);

            // The wait dialog is shown before the native call; both OnEndCommandEvent and the
            // result callback try to close it.
            WaitDialog.ShowDialogStatic(Localization.GetString(LocalizationStrings.MSG_CHECKING_LICENSE), null, null, false, false);
            CheckLicenseOwnWaitCommand(wih.Handle, BaseApp.daemonEngine, endCommandDelegateFuncAddress, checkLicenseAddress);
        }

        /// <summary>
        /// Refreshes the license view model on the dispatcher, then acts on the result: success may
        /// offer an update, a corrupted application closes the window, and any other result goes to
        /// the license error wizard.
        /// </summary>
        private void CheckActivationResult(TCheckingResultInfo result)
        {
            _hostWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate 
            {
                PreCheckActivationResult?.Invoke();
                BaseApp.m_MainWnd.MainWindowViewModel.LicenseViewModel.RefreshLicenseInfo();
                BaseApp.m_MainWnd.MainWindowViewModel.LicenseViewModel.RefreshFeatures();
            }));

            if (result.Result == TLicenseCheckingResult.lcrSuccess)
            {
                // An update is offered only when the engine reports a new version and the
                // CheckForUpdate setting is not 0; this path passes true, so a version the user
                // chose to skip is not offered again.
                if ((result.NewVersionAvailable != 0) && NeedToCheckForUpdates())
                {
                    ProcessResult_NewVersion(ref result, true);
                }
            }
            else if (result.Result == TLicenseCheckingResult.lcrApplicationIsCorrupted)
            {
                _hostWindow.Close(true);
            }
            else if (ProcessResult_LicenseError(ref result)) _hostWindow.Close(true);
        }

        /// <summary>
        /// Synchronous version of the license check: it blocks on the engine call and handles the
        /// result on the calling thread, with no wait dialog.
        /// </summary>
        public void CheckLicense()
        {
            TCheckingResultInfo result = new TCheckingResultInfo();
            BaseApp.daemonEngine.CheckActivation(0, 0, out result);
            CheckActivationResult(result);
        }

        public void CheckLicense(TCheckType checkType)
        {
            TCheckingResultInfo result;
            BaseApp.daemonEngine.CheckActivation(checkType, out result);
            CheckActivationResult(result);
        }

        /// <summary>
        /// Native callback for the update check. A trial warning that comes with a new version is
        /// handled like a success. Connection errors, unsuccessful results and an expired update
        /// period open the error wizard, whose return value is ignored here, so this path never
        /// closes the window. Any other result does nothing.
        /// </summary>
        public void OnEndCheckUpdate(ref EngineLib.TCheckingResultInfo result)
        {
            _hostWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                PreEndCheckUpdate?.Invoke();
                BaseApp.m_MainWnd.MainWindowViewModel.LicenseViewModel.RefreshLicenseInfo();
                BaseApp.m_MainWnd.MainWindowViewModel.LicenseViewModel.RefreshFeatures();
            })); 

            if ((result.Result == TLicenseCheckingResult.lcrSuccess)
                || ((result.NewVersionAvailable != 0) && (result.Result == TLicenseCheckingResult.lcrTrialWarning)))
            {
                if (result.NewVersionAvailable != 0)
                {
                    ProcessResult_NewVersion(ref result, false);
                }
                else
                {
                    // With no new version, a box shows the fixed product name and version followed
                    // by the localized latest-version text.
                    DTMessageBox.Show(string.Format("{0} {1}.{2}. ", "DAEMON Tools Lite", 10, 3) + Localization.GetString(LocalizationStrings.APP_LATEST_VERSION), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else if ((result.Result == TLicenseCheckingResult.lcrConnectionError)
                || (result.IsSuccessResult == 0)
                || (result.Result == TLicenseCheckingResult.lcrUpdatePeriodRanOut))
            {
                ProcessResult_LicenseError(ref result);
            }
        }

        public void OnEndCommandEvent()
        {
            WaitDialog.TryCloseWaitDialog();
        }

        /// <summary>
        /// Manual update check, run asynchronously with OnEndCommandEvent and OnEndCheckUpdate as
        /// the native callbacks.
        /// </summary>
        public void CheckForUpdate()
        {
            WindowInteropHelper wih = new WindowInteropHelper(_hostWindow);

            if (endCommandEventEvent == null)
                    endCommandEventEvent = OnEndCommandEvent;
            if (resultCommand == null)
                    resultCommand = OnEndCheckUpdate;
            IntPtr endCommandDelegateFuncAddress = new IntPtr(Marshal.GetFunctionPointerForDelegate(endCommandEventEvent).ToInt64());
            IntPtr resultCommandFuncAddress = new IntPtr(Marshal.GetFunctionPointerForDelegate(resultCommand).ToInt64());
            // Clearing SkipVersion means a version skipped earlier is offered again at the next
            // automatic check on startup.
            BaseApp.settings.SetString("SkipVersion", "Config", string.Empty);

            WaitDialog.ShowDialogStatic(Localization.GetString(LocalizationStrings.MSG_CHECK_UPDATES), null, null, false, false);
            CheckForUpdateCommandAsync(wih.Handle, BaseApp.daemonEngine, endCommandDelegateFuncAddress, resultCommandFuncAddress);
        }

        /// <summary>
        /// Shows the license information wizard after a fresh synchronous activation check; the
        /// window closes if the wizard asks to terminate, and UpdateLicense runs in either case.
        /// </summary>
        public void ShowLicenseDialog()
        {
            TCheckingResultInfo result = new TCheckingResultInfo();
            BaseApp.daemonEngine.CheckActivation(1, 0, out result);
            LicenseWizard licWizard = new LicenseWizard(ref result, _hostWindow);
            licWizard.DoModalLicenseInfo();
            if (licWizard.IsTerminate())
                _hostWindow.Close();
            _hostWindow.UpdateLicense();
        }

        private bool NeedToCheckForUpdates()
        {
            // A missing setting reads as 1, so update checks stay on unless they are explicitly
            // set to 0.
            if (BaseApp.settings.GetInt("CheckForUpdate", "Config", 1) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The update version string is read from the result's Message. When bCheckSkipVersion is
        /// true, the dialog is suppressed only if SkipVersion is non-empty and equal to that
        /// string; for example, a stored SkipVersion matching Message shows nothing, while an empty
        /// or different value shows the wizard.
        /// </summary>
        private void ProcessResult_NewVersion(ref EngineLib.TCheckingResultInfo checkingResultInfo, bool bCheckSkipVersion)
        {
            string skippedVersion = BaseApp.settings.GetString("SkipVersion", "Config", string.Empty);
            string updateVersion = EngineHelper.GetStringFromUshortArray(checkingResultInfo.Message);
            if ((bCheckSkipVersion == false) || string.IsNullOrEmpty(skippedVersion) || (skippedVersion != updateVersion))
            {
                LicenseWizard licWizard = new LicenseWizard(ref checkingResultInfo, _hostWindow);
                licWizard.DoModalUpdateAvailable();
            }
        }

        /// <summary>
        /// Returns the error wizard's result; CheckActivationResult treats true as a request to
        /// close the host window.
        /// </summary>
        private bool ProcessResult_LicenseError(ref EngineLib.TCheckingResultInfo checkingResultInfo)
        {
            LicenseWizard licWizard = new LicenseWizard(ref checkingResultInfo, _hostWindow);
            return licWizard.DoModalLicenseError();
        }
    }

}
