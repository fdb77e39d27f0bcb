/*
 * Writes a password-protected data image onto a USB drive in two pages: a device page where the
 * drive and options are picked, then a progress page. Reaching the progress page by Next in USB
 * mode builds save-image parameters from the linked data project, optionally formats the drive on
 * a pool task, and a background thread then starts the image save on the main dispatcher. The
 * constructor subscribes to the finished event and Destroy unsubscribes. A zero result from that
 * event copies the extractor to the drive and empties the project.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using ElriNex;
using ObneVik.Utils;
using DotNetCommon.ViewModel.Base;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using UacHelper.SharedClasses;
using EngineLib;
using JalraLia.NET.Common.Utils;

#endregion

namespace ObneVik.ViewModel.Wizards
{
    internal class ProtectedDataWizard : DTWizardBase
    {
        #region Private fields

        /// <summary>
        /// Device page model, and the source of the drive letter, password and formatting options
        /// read in OnShowPage; it also receives the write progress through the data project.
        /// </summary>
        private ProtectUSBVM _protectedDataDeviceSelectionVM;
        /// <summary>
        /// Data project whose tree becomes the image contents; it is created in CreatePages and
        /// cleared after a successful write.
        /// </summary>
        private WriteDataProjectVM WriteDataProjectVM;
        /// <summary>
        /// Progress page that collects the log lines and the final result of a run.
        /// </summary>
        private ProgressPageVM _progressPageVM;

        #endregion

        public override int PreProgressPageNextBtnTextTranslationId => 8479;


        public ProtectedDataWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.WriteProtectedData)
        {
            // Subscribed for the wizard's whole life, so Destroy must run to remove the handler;
            // until then every finished event still reaches this instance.
            EventAggregator.OnWriteProtectedDataFinished += OnWriteProtectedDataFinishedParams;
        }

        public override void Destroy()
        {
            EventAggregator.OnWriteProtectedDataFinished -= OnWriteProtectedDataFinishedParams;
            base.Destroy();
        }

        /// <summary>
        /// Only a zero result counts as success. For drive letter E the extractor is copied to
        /// "E:\", and the project is then cleared so the next run starts empty. isCanceling is
        /// ignored, and a nonzero result leaves the project untouched.
        /// </summary>
        public void OnWriteProtectedDataFinishedParams(bool isCanceling, int result)
        {
            if (result == 0)
            {
                EngineHelper.CopyExtractor(_protectedDataDeviceSelectionVM.CurrentPhysicalDevice.Value.Letter + @":\");
                ClearProject();
            }
        }

        public override void ClearProject()
        {
            // The project is null until CreatePages has run, so clearing earlier only clears the
            // base state.
            if (WriteDataProjectVM != null)
                WriteDataProjectVM.Clear();
            base.ClearProject();
        }

        /// <summary>
        /// Returns false before CreatePages has created the device page.
        /// </summary>
        public bool IsUSBMode()
        {
            return _protectedDataDeviceSelectionVM != null && _protectedDataDeviceSelectionVM.IsUsbMode;
        }

        protected override void CreatePages()
        {
            base.CreatePages();

            _protectedDataDeviceSelectionVM = new ProtectUSBVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProtectUSBPage(), _protectedDataDeviceSelectionVM));
            WriteDataProjectVM = new WriteDataProjectVM(this, false, false);
            // Fixes the image file system to UDF, which OnShowPage passes to SetTree along with
            // the project tree.
            WriteDataProjectVM.CurrentFileSystem = new ViewModelItem<DiskFileSystemType>("UDF", DiskFileSystemType.fsUDF);
            // Progress reported by the data project is shown on the device page.
            WriteDataProjectVM.OnProgressChanged = _protectedDataDeviceSelectionVM.ChangeProgress;
            _protectedDataDeviceSelectionVM.LinkedViewModelVM = WriteDataProjectVM;
            // Runs after LinkedViewModelVM is set, so the refresh sees the linked project.
            _protectedDataDeviceSelectionVM.Refresh();

            _progressPageVM = new ProgressPageVM(this);
            // OnShowPage adds its log lines before base.OnShowPage runs; with this flag off, a
            // refresh of the page leaves them in place.
            _progressPageVM.ClearLogOnRefresh = false;
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The work starts only when the progress page is the page being shown and Next led
            // there. Back or other navigation to it starts nothing.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                BaseApp.m_License.CheckLicense();
                // A failed feature check returns before base.OnShowPage, so the base handling of
                // the page is skipped too.
                if (!CheckFeatureState())
                    return;
                IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
                // Outside USB mode nothing is started here and control goes straight to the base
                // handler.
                if (_protectedDataDeviceSelectionVM.IsUsbMode)
                {
                    ISaveImageParameters saveImageParameters;

                    mediaManager.CreateSaveImageParameters(out saveImageParameters);
                    _progressPageVM.LogTextItems.Clear();
                    _progressPageVM.ProgressFileText = null;

                    saveImageParameters.SetTree(WriteDataProjectVM.ProjectTree, WriteDataProjectVM.CurrentFileSystem.Value);
                    saveImageParameters.SetDiskType(DiskType.dtBDROM);
                    saveImageParameters.SetPassword(1, _protectedDataDeviceSelectionVM.Password);
                    // For drive letter E this gives "E:\data.mds", which is passed through
                    // GetUniqueFileName before it is set as the output.
                    var outFileName = _protectedDataDeviceSelectionVM.CurrentPhysicalDevice.Value.Letter + @":\" + "data.mds";
                    outFileName = EngineHelper.GetUniqueFileName(outFileName, false);
                    saveImageParameters.SetOutputFileName(outFileName);

                    saveImageParameters.SetAsynchronous(1);

                    saveImageParameters.SetLogHandler(_progressPageVM);
                    Task<bool> formatTask = null;
                    _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8759), DateTime.Now.ToLongTimeString()));
                    // Captured by the format task, which overwrites it with the FormatDrive
                    // result. The initial error value is only a default.
                    WriteFlashResult formatResult = WriteFlashResult.FlashWriteError;
                    if (_protectedDataDeviceSelectionVM.IsFormatting)
                    {
                        // Formatting runs on a pool task. Each log and progress-bar change is sent
                        // to the main dispatcher, and the bool result tells the writer thread
                        // whether to go on.
                        formatTask = Task<bool>.Factory.StartNew(() =>
                        {
                            BaseApp.TraceWrite("Format Thread Started");
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8760), DateTime.Now.ToLongTimeString()));
                                _progressPageVM.IsIndeterminate = true;
                            }, true);
                            formatResult = BaseApp.AdminOperationsDecider.FormatDrive(_protectedDataDeviceSelectionVM.CurrentPhysicalDevice.Value.RootDirectory.ToString(),
                                _protectedDataDeviceSelectionVM.FileSystem.ToString().ToUpper(),
                                _protectedDataDeviceSelectionVM.DriveLabel, 1, 0);
                            // Set inside the dispatcher callback and returned afterwards; any
                            // result but FlashWriteSuccess makes it false.
                            bool formatSuccess = true;
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                switch (formatResult)
                                {
                                    case WriteFlashResult.FlashWriteSuccess:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8761), DateTime.Now.ToLongTimeString()));
                                        break;
                                    case WriteFlashResult.FlashWriteError:
                                    default: // a result the helper gives besides these (not formatted, no connection, volume in use) is a failure too
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8763), DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    case WriteFlashResult.FlashWriteNotEnoughSpace:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8775), DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    case WriteFlashResult.FlashWriteAccessDenied:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8776), DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    case WriteFlashResult.FlashWriteDiskError:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8777), DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                }
                                _progressPageVM.IsIndeterminate = false;
                            }, true);
                            return formatSuccess;
                        });
                    }

                    // The waiting happens on a separate thread, so the caller of OnShowPage is not
                    // blocked. Without formatting, formatTask is null and the thread goes straight
                    // to the save.
                    new Thread(() =>
                    {
                        if (formatTask != null)
                        {
                            Task.WaitAll(formatTask);
                        }

                        // A failed format ends the run with FlashWriteError, and the image is
                        // never written.
                        if (_protectedDataDeviceSelectionVM.IsFormatting && formatTask != null && !formatTask.Result)
                        {
                            _progressPageVM.OnFinish((int)WriteFlashResult.FlashWriteError);
                            return;
                        }

                        // Clears the formatting option once it has been carried out or was not
                        // asked for, so running again with the same page does not format a second
                        // time.
                        ThreadHelper.ExecuteInMainDispatcher(() => { _protectedDataDeviceSelectionVM.IsFormatting = false; }, true);

                        BaseApp.TraceWrite("WriteImage Thread Started");
                        // The save starts on the main dispatcher, using the parameters built
                        // earlier on the calling thread.
                        ThreadHelper.ExecuteInMainDispatcher(() => { mediaManager.SaveToImage(saveImageParameters); }, true);
                    }).Start();

                }
            }
            base.OnShowPage(pageViewAndModelPair);
        }

        public override string FeatureGUID => "usb";
    }
}
