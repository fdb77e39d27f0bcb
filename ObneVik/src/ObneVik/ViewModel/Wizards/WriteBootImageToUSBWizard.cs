/*
 * Writes a bootable image to a USB drive through admin operations, with optional MBR rewrite and
 * drive format steps before the image copy. When the progress page is reached by Next, a callback
 * handler wrapping that page is installed on the admin operations object. The MBR and format steps
 * each run as pool tasks, and the format task waits for the MBR task. A coordinator thread waits
 * for both, then on the main dispatcher sets the boot marker and calls CreateBootableFlash.
 * WriteUsbProgressCallbackHandler forwards progress, log and cancel queries from the admin side to
 * the progress page, and asks the user only about low space.
 */
#region

using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using UacHelper.SharedClasses;
using EngineLib;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

#endregion

namespace ObneVik.ViewModel.Wizards
{
    internal class WriteBootImageToUSBWizard : DTWizardBase
    {
        #region Private fields

        /// <summary>
        /// Page holding the image path, target device, password and the MBR, format and Linux
        /// options read during the run.
        /// </summary>
        private WriteBootImageToUSBVM _writeBootUsbPage;
        /// <summary>
        /// Progress page that shows the log lines and receives the final result through OnFinish,
        /// either directly or via the callback handler.
        /// </summary>
        private ProgressPageVM _progressPageVM;

        #endregion

        #region Ctor

        public WriteBootImageToUSBWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.WriteImageUSB)
        {
        }

        #endregion

        protected override void CreatePages()
        {
            base.CreatePages();
            _writeBootUsbPage = new WriteBootImageToUSBVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateBootableUSBPage(), _writeBootUsbPage));
            _progressPageVM = new ProgressPageVM(this);
            _progressPageVM.ClearLogOnRefresh = false;
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The write begins only when the progress page is the page shown and Next led to it.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                WriteFlashResult writeFlashResult = WriteFlashResult.FlashWriteError;
                // The MBR choice is stored as 0 or 1 under GuiNamespace/BootableFlashWriteMBR
                // before any work starts.
                Settings.SetValue("GuiNamespace", "BootableFlashWriteMBR", Convert.ToInt32(_writeBootUsbPage.IsRewriteMBR));
                _progressPageVM.LogTextItems.Clear();
                _progressPageVM.ProgressFileText = null;
                IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8759), DateTime.Now.ToLongTimeString()));
                // The handler keeps the progress page object held by the field at this moment. It
                // is installed before any admin call, so the MBR, format and bootable-flash steps
                // can all report through it.
                WriteUsbProgressCallbackHandler writeUsbProgressCallbackHandler = new WriteUsbProgressCallbackHandler(ref _progressPageVM);
                BaseApp.AdminOperationsDecider.CallbackInstance = writeUsbProgressCallbackHandler;
                // A null task means that step was not requested, and every later check tests for
                // null first.
                Task<bool> rewriteMBRTask = null;
                Task<bool> formatTask = null;
                if (_writeBootUsbPage.IsRewriteMBR)
                {
                    rewriteMBRTask = Task<bool>.Factory.StartNew(() =>
                    {
                        bool rewriteMbrResult = true;
                        BaseApp.TraceWrite("RewriteMBR Thread Started");
                        int createMbrResult = 1;
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8784), DateTime.Now.ToLongTimeString()));
                        }, true);
                        // Passes the device name, the drive letter, the MBR flag as 0 or 1, and
                        // the device's total size in bytes as an unsigned value.
                        createMbrResult = BaseApp.AdminOperationsDecider.CreateMBR(_writeBootUsbPage.CurrentPhysicalDevice.Value.DeviceName,
                            _writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(),
                            Convert.ToInt32(_writeBootUsbPage.IsRewriteMBR),
                            (ulong)_writeBootUsbPage.CurrentPhysicalDevice.Value.TotalSize);
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            // Result codes are mapped to log lines: 0 means success, 2 and 4 each
                            // have their own failure message, and any other value logs a generic
                            // failure. Every nonzero code makes the task return false.
                            if (createMbrResult == 0)
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8785), DateTime.Now.ToLongTimeString()));
                            }
                            else if (createMbrResult == 2)
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8810), DateTime.Now.ToLongTimeString()));
                                rewriteMbrResult = false;
                            }
                            else if (createMbrResult == 4)
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8777), DateTime.Now.ToLongTimeString()));
                                rewriteMbrResult = false;
                            }
                            else
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8786), DateTime.Now.ToLongTimeString()));
                                rewriteMbrResult = false;
                            }
                        }, true);
                        return rewriteMbrResult;
                    });
                }
                if (_writeBootUsbPage.IsFormatting)
                {
                    formatTask = Task<bool>.Factory.StartNew(() =>
                    {
                        bool formatSuccess = true;
                        // Waits for the MBR task so the disk steps run in order: MBR first, then
                        // format.
                        if (rewriteMBRTask != null)
                        {
                            Task.WaitAll(rewriteMBRTask);
                        }

                        // After a failed MBR rewrite the format is skipped and false is returned
                        // without a log line of its own, since the MBR task has already logged the
                        // failure.
                        if (_writeBootUsbPage.IsRewriteMBR && rewriteMBRTask != null && !rewriteMBRTask.Result)
                        {
                            return false;
                        }

                        BaseApp.TraceWrite("Format Thread Started");
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8760), DateTime.Now.ToLongTimeString()));
                            _progressPageVM.IsIndeterminate = true;
                        }, true);
                        // The result goes into the shared writeFlashResult, is written on the pool
                        // thread and then read by the dispatcher callback below. Any value but
                        // FlashWriteSuccess sets formatSuccess to false.
                        writeFlashResult = BaseApp.AdminOperationsDecider.FormatDrive(_writeBootUsbPage.CurrentPhysicalDevice.Value.RootDirectory.ToString(),
                            _writeBootUsbPage.FileSystem.ToString().ToUpper(),
                            _writeBootUsbPage.DriveLabel, 1, 0);
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            switch (writeFlashResult)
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
                // The coordinator thread waits only for the tasks that exist. If neither step was
                // requested the list is empty and WaitAll returns at once.
                new Thread(() =>
                {
                    List<Task> tasksList = new List<Task>();
                    if (rewriteMBRTask != null)
                    {
                        tasksList.Add(rewriteMBRTask);
                    }
                    if (formatTask != null)
                    {
                        tasksList.Add(formatTask);
                    }
                    try
                    {
                        Task.WaitAll(tasksList.ToArray());
                    }
                    catch (AggregateException ex)
                    {
                        // An exception inside either task surfaces here as AggregateException. It
                        // is traced and the run ends with FlashWriteError before any bootable
                        // write.
                        BaseApp.TraceWrite(ex.ToString());
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            _progressPageVM.OnFinish((int)WriteFlashResult.FlashWriteError);
                        }, true);
                        return;
                    }

                    BaseApp.TraceWrite("WriteImage Thread Started");
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        // A failed step of either kind ends the run. A format skipped because the
                        // MBR rewrite failed also returns false, so both conditions can hold at
                        // once.
                        if ((_writeBootUsbPage.IsFormatting && formatTask != null && !formatTask.Result)
                            || (_writeBootUsbPage.IsRewriteMBR && rewriteMBRTask != null && !rewriteMBRTask.Result))
                        {
                            _progressPageVM.OnFinish((int)WriteFlashResult.FlashWriteError);
                            return;
                        }

                        // Sets the boot marker on the selected drive letter. Any nonzero result
                        // logs a disk error and ends the run, and the bootable write is not
                        // attempted.
                        int result = BaseApp.AdminOperationsDecider.SetMarkerOfBootablePartition(_writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString());
                        if (result != 0)
                        {
                            _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8777), DateTime.Now.ToLongTimeString()));
                            _progressPageVM.OnFinish((int)WriteFlashResult.FlashWriteError);
                        }
                        if (result == 0)
                        {
                            // The OS type follows IsLinuxImage, and the last argument is
                            // Convert.ToInt32(true), which is 1. A false return is reported
                            // through the handler's OnFinish, which passes it on to the progress
                            // page. Success is not reported from this method.
                            if (!BaseApp.AdminOperationsDecider.CreateBootableFlash(_writeBootUsbPage.ImagePath, _writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(), _writeBootUsbPage.Password,
                                _writeBootUsbPage.IsLinuxImage ? BootableImageOS.IMAGE_OS_LINUX : BootableImageOS.IMAGE_OS_WINDOWS, Convert.ToInt32(true)))
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(Localization.GetString(8777), DateTime.Now.ToLongTimeString()));
                                writeUsbProgressCallbackHandler.OnFinish((int)WriteFlashResult.FlashWriteError);
                            }
                        }
                    }, true);
                }).Start();
            }
            base.OnShowPage(pageViewAndModelPair);
        }

        public void SetImagePath(string imagePath)
        {
            // Ignored until CreatePages has created the page.
            if (_writeBootUsbPage != null)
                _writeBootUsbPage.ImagePath = imagePath;
        }

        public override string FeatureGUID => "usb";
    }

    /// <summary>
    /// Callbacks from the admin side are not posted to the UI synchronization context and may run
    /// concurrently. For that reason each member forwards straight to the progress page, and
    /// AskUserConfirmation moves its dialog to the main dispatcher itself.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class WriteUsbProgressCallbackHandler : IWriteUsbProgressCallback, IMediaProcessLogHandler, IProgressEvents
    {
        #region Private fields

        private ProgressPageVM _progressPage;

        /// <summary>
        /// Queried from the progress page on every read, so a cancel made while an operation runs
        /// is seen at the next poll.
        /// </summary>
        private int _isCanceled
        {
            get
            {
                int isCancelled = 0;
                _progressPage.GetIsCanceled(out isCancelled);
                return isCancelled;
            }
        }

        #endregion

        /// <summary>
        /// Because of ref, the handler stores the object the caller's variable points to now;
        /// assigning that variable later does not change what the handler uses.
        /// </summary>
        public WriteUsbProgressCallbackHandler(ref ProgressPageVM progressPage)
        {
            _progressPage = progressPage;
        }

        public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
        {
            _progressPage.OnBurnMessage(Message, MessageType);
        }

        public void OnSetProgress(double nPercent)
        {
            _progressPage.OnSetProgress(nPercent);
        }

        public void OnFinish(int hrResult)
        {
            _progressPage.OnFinish(hrResult);
        }

        /// <summary>
        /// This member, the out overload and OnCheckCancel all return the same _isCanceled value
        /// for their different interfaces.
        /// </summary>
        public int GetIsCanceled()
        {
            return _isCanceled;
        }

        public void GetIsCanceled(out int pbIsCanceled)
        {
            pbIsCanceled = _isCanceled;
        }

        public void OnCheckCancel(out int pvbIsCancel)
        {
            pvbIsCancel = _isCanceled;
        }

        public void SetMaxStages(int nMaxStages)
        {
            _progressPage.SetMaxStages(nMaxStages);
        }

        public void SetCurrentStage(int nStage)
        {
            _progressPage.SetCurrentStage(nStage);
        }

        public bool AskUserConfirmation(WriteFlashResult question)
        {
            // Stays false unless the dialog is shown and answered Yes.
            bool confirm = false;
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Only a low-space question shows a Yes/No dialog. Any other question returns
                // false without asking the user.
                if (question == WriteFlashResult.FlashWriteNotEnoughSpace)
                {
                    confirm = DTMessageBox.Show(BaseApp.m_MainWnd, Localization.GetString(7524), MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                              MessageBoxResult.Yes;
                }
            }, true);
            return confirm;
        }

        public void GetMaxStages(out int pnMaxStages)
        {
            _progressPage.GetMaxStages(out pnMaxStages);
        }

        public void GetCurrentStage(out int pnStage)
        {
            _progressPage.GetCurrentStage(out pnStage);
        }

        public void OnProgress(long nCurrentSector, long nTotalPos)
        {
            _progressPage.OnProgress(nCurrentSector, nTotalPos);
        }

        public void OnSetLogEvent(string bsLogEvent)
        {
            _progressPage.OnSetLogEvent(bsLogEvent);
        }

        /// <summary>
        /// Buffer status reports are ignored.
        /// </summary>
        public void OnSetBuferStatus(int nPercent)
        {
        }

        /// <summary>
        /// Message box requests are ignored, so nothing is shown to the user.
        /// </summary>
        public void OnMessageBox(string Message, int MessageType)
        {
        }

        public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
        {
            // Edit prompts are answered at once with empty text and bRet 0, without showing any
            // input to the user.
            Text = "";
            bRet = 0;
        }
    }
}
