/*
 * Runs the progress page shown while a wizard's operation is underway. The engine reports through
 * the three callback interfaces, usually from its own threads, and most handlers marshal onto the
 * UI dispatcher before touching bound state. OnShowPage resets the page, picks the text and
 * taskbar mode for the wizard type and starts the one-second timer. SetMaxStages, SetCurrentStage
 * and the progress callbacks then move the bar and the time estimate, and OnFinish or
 * OnActionFinished ends the run in FinishOp, which fires completion events, writes the outcome and
 * re-enables the buttons. A cancel sets _isCanceling, which the engine reads back through its
 * polling methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using ObneVik.Analytics;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ElriNex;
using EngineLib;
using DotNetCommon.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Acts as the callback sink for burning, image building and scanning operations at once, so it
    /// offers both a stage-based progress path (SetProgress) and a per-file progress path
    /// (OnProgress).
    /// </summary>
    public class ProgressPageVM : DTWizardPageBaseVM, IMediaProcessLogHandler, IDSAsyncResultHandler, IProgressEvents
    {
        /// <summary>
        /// Cleared by RefreshPage unless ClearLogOnRefresh is false, and appended to by
        /// OnBurnMessage and FinishOp; LogCollection returns this same instance.
        /// </summary>
        public ObservableCollection<LogTextItem> LogTextItems;
        /// <summary>
        /// Backing field of IsIndeterminate.
        /// </summary>
        private bool bErasing;
        /// <summary>
        /// Assigned from outside this class; FinishOp stops whichever of the two animations has
        /// been set and ignores a null one.
        /// </summary>
        public Storyboard discAnimated  = null;
        public Storyboard ramAnimated = null;

        #region UI
        /// <summary>
        /// Used only by the constructor, which passes a buffer for the theme name and nulls for the
        /// colour and size names.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("uxtheme", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)]
        public extern static Int32 GetCurrentThemeName(StringBuilder stringThemeName, Int32 lengthThemeName, StringBuilder stringColorName, Int32 lengthColorName, StringBuilder stringSizeName, Int32 lengthSizeName);


        /// <summary>
        /// Controls the Next and reopen buttons, and CanMoveToNextPage reads it; FinishOp sets it
        /// and RefreshPage clears it.
        /// </summary>
        public bool IsOperationFinished
        {
            get { return _isOperationFinished; }
            set
            {
                if (_isOperationFinished == value) return;
                _isOperationFinished = value;
                OnPropertyChanged("IsOperationFinished");
            }
        }

        /// <summary>
        /// True from OnShowPage until FinishOp; while it is set, CanClose refuses to close and
        /// offers to cancel instead.
        /// </summary>
        public bool IsOperationInProgress
        {
            get { return _isOperationInProgress; }
            set
            {
                if (_isOperationInProgress == value) return;
                _isOperationInProgress = value;
                OnPropertyChanged("IsOperationInProgress");
            }
        }

        /// <summary>
        /// Set only in FinishOp's failure branch, which a cancel also reaches because a cancel
        /// forces the result to 1.
        /// </summary>
        public bool IsFailed
        {
            get { return _isFailed; }
            set
            {
                if (_isFailed == value) return;
                _isFailed = value;
                OnPropertyChanged("IsFailed");
            }
        }

        /// <summary>
        /// Compared by reference, and every caller builds a new brush, so each assignment raises
        /// the change.
        /// </summary>
        public SolidColorBrush OperationResultForeground
        {
            get { return _operationResultForeground; }
            set
            {
                if (_operationResultForeground == value) return;
                _operationResultForeground = value;
                OnPropertyChanged("OperationResultForeground");
            }
        }

        public ImageSource OperationResultImageSource
        {
            get { return _operationResultImageSource; }
            set
            {
                if (_operationResultImageSource == value) return;
                _operationResultImageSource = value;
                OnPropertyChanged("OperationResultImageSource");
            }
        }

        /// <summary>
        /// The main window, whose taskbar entry shows the progress and whose title FinishOp saves
        /// and puts back around the flash.
        /// </summary>
        private Window _hostWindow;
        private ImageSource _operationResultImageSource;
        private SolidColorBrush _operationResultForeground;


        public DTWizardBase CurrentWizard
        {
            get
            {
                return Wizard;
            }
        }

        /// <summary>
        /// RefreshPage writes the field directly without a notification. Setting it to Hidden also
        /// changes CanMoveToNextPage, which then waits for the operation to finish.
        /// </summary>
        public Visibility VisibilityLogListView
        {
            get
            {
                return _visibilityLogListView;
            }
            set
            {
                if (_visibilityLogListView == value) return;

                _visibilityLogListView = value;
                OnPropertyChanged("VisibilityLogListView");
            }
        }
        /// <summary>
        /// The USB and RAM disc wizards hide the disc animation because each shows its own fill,
        /// switched by the two properties below.
        /// </summary>
        public Visibility VisibilityAnimatedDisc
        {
            get
            {
                if (Wizard.WizardType == ProjectType.WriteImageUSB || Wizard.WizardType == ProjectType.CreateRAMDisc)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        public Visibility VisibilityUsbFill
        {
            get
            {
                if (Wizard.WizardType == ProjectType.WriteImageUSB)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility VisibilityRamFill
        {
            get
            {
                if (Wizard.WizardType == ProjectType.CreateRAMDisc)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }


        /// <summary>
        /// A plain notifying property; it and DiscSizeStr below do nothing beyond storing the text
        /// and raising a change.
        /// </summary>
        public string DiscTypeStr
        {
            get { return _discTypeStr; }
            set
            {
                if (_discTypeStr == value) return;
                _discTypeStr = value;
                OnPropertyChanged("DiscTypeStr");
            }
        }

        public string DiscSizeStr
        {
            get { return _discSizeStr; }
            set
            {
                if (_discSizeStr == value) return;
                _discSizeStr = value;
                OnPropertyChanged("DiscSizeStr");
            }
        }


        /// <summary>
        /// Set by the constructor only when the active theme file is the Aero one; only then is a
        /// TaskbarItemInfo created, which is why every taskbar update first checks for null.
        /// </summary>
        bool makeTaskBar = false;
        private Visibility _visibilityLogListView;

        #endregion

        private LogTextItem _selectedLogItem;
        public LogTextItem SelectedLogItem
        {
            get => _selectedLogItem; set
            {
                if (_selectedLogItem == value)
                    return;
                _selectedLogItem = value;
                OnPropertyChanged(nameof(SelectedLogItem));
            }
        }

        /// <summary>
        /// _isCanceling is the cancel flag that GetIsCanceled, OnCheckCancel and OnActionProcess
        /// hand back to the engine; only CanClose sets it and only RefreshPage clears it.
        /// </summary>
        private int _currentBufferStatusPos;
        private int _currentProgressPos;
        private string _progressText;
        private bool _isCanceling;

        private bool _isOperationFinished;
        private bool _isOperationInProgress;
        private bool _isFailed;
        private string _discTypeStr;
        private string _discSizeStr;


        #region Progress page name & image
        /// <summary>
        /// Filled with the icon below by SetProgressPageNameIco when the page is shown.
        /// </summary>
        private string _wizardPageName;
        public string WizardPageName
        {
            get => _wizardPageName; set
            {
                if (_wizardPageName == value)
                    return;
                _wizardPageName = value;
                OnPropertyChanged(nameof(WizardPageName));
            }
        }

        private ImageSource _icoSmallProgress;
        public ImageSource IcoSmallProgress
        {
            get => _icoSmallProgress; set
            {
                if (_icoSmallProgress == value)
                    return;
                _icoSmallProgress = value;
                OnPropertyChanged(nameof(IcoSmallProgress));
            }
        }
        #endregion

        /// <summary>
        /// A DispatcherTimer, so OnTimer runs on the UI thread; _secondsCounter counts elapsed
        /// seconds, _leftSecs holds the remaining-time estimate and _ticksCounter the
        /// Environment.TickCount at which the estimate started.
        /// </summary>
        private readonly DispatcherTimer _timer;
        int _secondsCounter;
        int _leftSecs;
        int _ticksCounter;


        /// <summary>
        /// Empty until SetProgress has an estimate (past 3%), and again whenever the estimate works
        /// out to 0 seconds.
        /// </summary>
        public string TimeLeftStr
        {
            get
            {
                if (_leftSecs == 0)
                    return "";

                return Localization.GetString(5288) + " " + TimeLeft;
            }
        }

        public string TimeLeft
        {
            get
            {
                if (_leftSecs == 0)
                    return "";

                return EngineHelper.FormatTime(_leftSecs);
            }
        }

        /// <summary>
        /// Formats the seconds counted by OnTimer, so it only advances while the timer runs,
        /// between OnShowPage and FinishOp.
        /// </summary>
        public string TimeElapsed
        {
            get
            {
                return EngineHelper.FormatTime(_secondsCounter);
            }
        }

        public string TimeElapsedStr
        {
            get
            {
                return Localization.GetString(4385) + " " + TimeElapsed;
            }
        }

        /// <summary>
        /// Only TimeElapsedStr is raised, so a binding to TimeElapsed alone would not refresh each
        /// second.
        /// </summary>
        void OnTimer(object sender, EventArgs e)
        {
            _secondsCounter++;
            OnPropertyChanged("TimeElapsedStr");
        }

        /// <summary>
        /// Set by the engine through SetMaxStages and SetCurrentStage; SetProgress treats the stage
        /// as 1-based, and a stage count of 0 keeps the percentage at 0.
        /// </summary>
        private int m_nStage;
        private int m_nMaxStages;
        /// <summary>
        /// When false, RefreshPage keeps the previous run's log.
        /// </summary>
        public bool ClearLogOnRefresh = true;

        private int currentFileProgress;
        private string progressFileText = "";
        /// <summary>
        /// The log collection is created before RefreshPage runs at the end, because RefreshPage
        /// clears it.
        /// </summary>
        public ProgressPageVM(DTWizardBase wizard) : base(wizard)
        {
            _hostWindow = BaseApp.m_MainWnd;
            LogTextItems = new ObservableCollection<LogTextItem>();
            
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += OnTimer;

            // Any failure in the theme lookup, such as the call itself throwing, is swallowed and
            // simply leaves makeTaskBar false.
            try
            {
                StringBuilder themeName = new StringBuilder(260);
                // The buffer size 260 is given as the name length so the call cannot write past
                // the StringBuilder.
                GetCurrentThemeName(themeName, 260, null, 0, null, 0);
                string theme = themeName.ToString();

                if (theme.ToLower().Contains("aero.msstyles"))
                {
                    makeTaskBar = true;
                }

            }
            catch (Exception)
            { }

            // Each construction gives the main window a fresh TaskbarItemInfo, so progress from an
            // earlier page instance does not carry over.
            if (makeTaskBar)
                _hostWindow.TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo();

            RefreshPage();
        }

        /// <summary>
        /// The setter has no equality check and always notifies. Indeterminate mode hides the
        /// percentage in ProgressText and changes whether the Cancel button may show for the USB
        /// wizard.
        /// </summary>
        public bool IsIndeterminate
        {
            get => bErasing; set
            {
                bErasing = value;
                OnPropertyChanged(nameof(IsIndeterminate));
                OnPropertyChanged(nameof(PreviousButtonVisibility));
                OnPropertyChanged("ProgressPercentageEnabled");
            }
        }

        /// <summary>
        /// Resets all per-run state so the page can host another operation: counters, flags,
        /// progress, taskbar state and, optionally, the log; buttons are re-evaluated at the end.
        /// </summary>
        public void RefreshPage()
        {
            if (ClearLogOnRefresh)
                LogTextItems.Clear();
            
            CurrentBufferStatusPos = 0;
            CurrentProgressPos = 0;
            _isCanceling = false;
            IsOperationFinished = false;
            IsOperationInProgress = false;
            IsFailed = false;
            IsIndeterminate = false;
            _secondsCounter = 0;
            _leftSecs = 0;
            _ticksCounter = 0;
            // Written to the field without a notification; the next SetOperationProgressText
            // decides whether the log is hidden.
            _visibilityLogListView = Visibility.Visible;
            FirstStepEnabled = false;

            if (_hostWindow.TaskbarItemInfo != null)
                _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;

            OnPropertyChanged("ProgressText");
            OnPropertyChanged("IsIndeterminate");
            OnPropertyChanged("TimeLeftStr");
            OnPropertyChanged("TimeElapsedStr");
            RefreshButtons();
        }

        /// <summary>
        /// Chooses the final status text by wizard type and outcome. The cancel check comes before
        /// the result check, so a canceled run shows the canceled text even though FinishOp has
        /// forced its result to 1. A wizard type not listed leaves ProgressText as it was.
        /// </summary>
        void SetOperationFinishedText(int result)
        {
            switch (Wizard.WizardType)
            {
                case ProjectType.BurnImage:
                case ProjectType.BurnData:
                case ProjectType.BurnAudio:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8677);  // "Burning canceled"  
                        else if (result == 0)
                            ProgressText = Localization.GetString(8675);  // "Burning successful"  
                        else
                            ProgressText = Localization.GetString(8676);  // "Burning failed"  
                    }
                    break;
                case ProjectType.CopyDisc:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8668); // "Copying canceled"  
                        else if (result == 0)
                            ProgressText = Localization.GetString(8666); // "Copying successful"  
                        else
                            ProgressText = Localization.GetString(8667); // "Copying failed"  
                    }
                    break;
                case ProjectType.EraseDisc:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8671);  //"Erasing canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8669);  //"Erasing successful"  
                        else
                            ProgressText = Localization.GetString(8670);  //"Erasing failed" 
                    }
                    break;
                case ProjectType.CreateTrueCryptImage:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8871);  //"Creation TrueCrypt canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8869);  //"Creation TrueCrypt successful"  
                        else
                            ProgressText = Localization.GetString(8870);  //"Creation TrueCrypt failed" 
                    }
                    break;
                case ProjectType.CreateVHD:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8662);  //"Creation canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8660);  //"Creation successful"  
                        else
                            ProgressText = Localization.GetString(8661);  //"Creation failed" 
                    }
                    break;
                case ProjectType.CreateRAMDisc:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8686);  //"Creation canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8684);  //"Creation successful"  
                        else
                            ProgressText = Localization.GetString(8685);  //"Creation failed"  
                    }
                    break;
                case ProjectType.CreateAudioImage:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(9083);  //"Creation canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(9081);  //"Creation successful"  
                        else
                            ProgressText = Localization.GetString(9082);  //"Creation failed" 
                    }
                    break;
                case ProjectType.CreateDataImage:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(9080);  //"Creation canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(9078);  //"Creation successful"  
                        else
                            ProgressText = Localization.GetString(9079);  //"Creation failed" 
                    }
                    break;
                case ProjectType.GrabImage:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8665);  //"Creating canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8663);  //"Creating successful"  
                        else
                            ProgressText = Localization.GetString(8664);  //"Creating failed" 
                    }
                    break;
                case ProjectType.ConvertImage:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8674);  //"Conversion canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8672);  //"Conversion successful"  
                        else
                            ProgressText = Localization.GetString(8673);  //"Conversion failed" 
                    }
                    break;
                case ProjectType.EditDataImage:
                case ProjectType.EditAudioImage:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8680);  //"Modifying canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8678);  //"Modifying successful"  
                        else
                            ProgressText = Localization.GetString(8679);  //"Modifying failed" 
                    }
                    break;
                case ProjectType.WriteImageUSB:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8683);  //"Writing canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8681);  //"Writing successful"  
                        else
                            ProgressText = Localization.GetString(8682);  //"Writing failed" 
                    }
                    break;
                case ProjectType.WriteProtectedData:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8854);  //"Conversion canceled"   
                        else if (result == 0)
                        {
                            // A protected-data wizard writing to a USB stick reuses the USB
                            // writing success text; any other destination gets the conversion
                            // text.
                            var wiz = Wizard as ProtectedDataWizard;
                            if (wiz != null && wiz.IsUSBMode())
                                ProgressText = Localization.GetString(8681);  //"Writing successful"     
                            else
                                ProgressText = Localization.GetString(8852);  //Conversion successful"  
                        }
                        else
                            ProgressText = Localization.GetString(8853);  //"Conversion failed" 
                    }
                    break;
                case ProjectType.WritableROM:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(8880);  //"Conversion canceled"   
                        else if (result == 0)
                            ProgressText = Localization.GetString(8878);  //"Conversion successful"  
                        else
                            ProgressText = Localization.GetString(8879);  //"Conversion failed" 
                    }
                    break;
                case ProjectType.ScanThisPC:
                    {
                        if (_isCanceling)
                            ProgressText = Localization.GetString(4249); //"Scanning canceled"   
                        else if (result == 0)
                        {
                            // The `as` casts assume the running wizard is a ScanThisPCWizard,
                            // which this case guarantees; the found count is shown and also sent
                            // as the label of an analytics event.
                            ProgressText = String.Format(Localization.GetString(9050), (Wizard as ScanThisPCWizard).CntFoundImages.ToString());  // "Found {0} images"  
                            SenderGoogleAnalytics gaSender = new SenderGoogleAnalytics();
                            gaSender.SendMessageEvent("ImageCatalog", "ImagesFoundByScan", (Wizard as ScanThisPCWizard).CntFoundImages.ToString(), 0, false);
                        }
                        else
                            ProgressText = Localization.GetString(4376);    //"Scanning failed" 
                    }
                    break;

            }

            // Canceled and failed runs get the same brush and image; only a result of 0 gets the
            // success pair.
            if (_isCanceling)
            {
                OperationResultForeground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(222, 22, 22));
                OperationResultImageSource = Application.Current.TryFindResource("OperationProgressErrorBig") as ImageSource;
            }
            else if (result == 0)
            {
                OperationResultForeground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(100, 182, 28));
                OperationResultImageSource = Application.Current.TryFindResource("OperationProgressSuccessBig") as ImageSource;
            }
            else
            {
                OperationResultForeground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(222, 22, 22));
                OperationResultImageSource = Application.Current.TryFindResource("OperationProgressErrorBig") as ImageSource;
            }
        }

        /// <summary>
        /// Sets the in-progress text for the wizard type and, for the types whose progress the
        /// engine does not report usefully, hides the log and switches to indeterminate mode.
        /// </summary>
        void SetOperationProgressText()
        {
            switch (Wizard.WizardType)
            {
                case ProjectType.BurnImage:
                    // OnBurnMessage may already have set the tray-opening text; that text is left
                    // in place rather than overwritten with the burning text.
                    if (ProgressText == null || !ProgressText.Contains(Localization.GetString(8610)))   //"Opening media tray..."
                        ProgressText = Localization.GetString(8603); //"Burning in progress..."  
                    break;
                case ProjectType.CopyDisc:
                    ProgressText = Localization.GetString(8604);     //"Copying in progress..."  
                    break;
                case ProjectType.EraseDisc:
                    ProgressText = Localization.GetString(8605);     //"Erasing in progress..."  
                    VisibilityLogListView = Visibility.Hidden;
                    IsIndeterminate = true;
                    break;
                case ProjectType.CreateVHD:
                    ProgressText = Localization.GetString(8600);     //"Creation in progress..."  
                    VisibilityLogListView = Visibility.Hidden;
                    IsIndeterminate = true;
                    break;
                case ProjectType.CreateTrueCryptImage:
                    ProgressText = Localization.GetString(8868);     //TrueCrypt creation in progress..."  
                    VisibilityLogListView = Visibility.Hidden;
                    break;
                case ProjectType.CreateRAMDisc:
                    ProgressText = Localization.GetString(8611);     //"In progress..."  
                    VisibilityLogListView = Visibility.Hidden;
                    IsIndeterminate = true;
                    break;
                case ProjectType.GrabImage:
                    ProgressText = Localization.GetString(8601);     //"Making image in progress..."  
                    break;
                case ProjectType.BurnData:
                    ProgressText = Localization.GetString(8606);     //"Burning in progress..."  
                    break;
                case ProjectType.BurnAudio:
                    ProgressText = Localization.GetString(8607);     //"Burning in progress..."  
                    break;
                case ProjectType.ConvertImage:
                    ProgressText = Localization.GetString(8602);     //"Conversion in progress..."  
                    break;
                case ProjectType.CreateDataImage:
                case ProjectType.EditDataImage:
                    ProgressText = Localization.GetString(9045);     //"Processing files..."  
                    VisibilityLogListView = Visibility.Hidden;
                    break;
                case ProjectType.CreateAudioImage:
                case ProjectType.EditAudioImage:
                    ProgressText = Localization.GetString(9046);     //"Processing files..."  
                    VisibilityLogListView = Visibility.Hidden;
                    break;
                case ProjectType.WriteImageUSB:
                    ProgressText = Localization.GetString(8612);     //"Opening USD..."  
                    break;
                case ProjectType.WriteProtectedData:
                    ProgressText = Localization.GetString(9047);     //"Processing files..."  
                    break;
                case ProjectType.WritableROM:
                    ProgressText = Localization.GetString(8881);     //"Burning..."  
                    VisibilityLogListView = Visibility.Hidden;
                    break;
                case ProjectType.ScanThisPC:
                    ProgressText = Localization.GetString(9040);     //"Indetification in progress..."  
                    break;
            }

            // The trailing "..." is what makes the ProgressText getter append the percentage. The
            // += reads the getter, which returns the bare text here because it does not yet end
            // with "...", so no percentage gets baked in.
            if (_progressText != null && !_progressText.EndsWith("..."))
                ProgressText += "...";

            // A neutral brush and no result image while the operation runs;
            // SetOperationFinishedText replaces both at the end.
            OperationResultForeground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 192, 192));
            OperationResultImageSource = null;
        }

        /// <summary>
        /// Raises every button-related property and resets the button texts, so the wizard redraws
        /// Next, Cancel, main-window and reopen buttons from the current flags.
        /// </summary>
        void RefreshButtons()
        {
            OnPropertyChanged("ProgressText");
            OnPropertyChanged("NextIsEnabled");
            SetNextButtonText();
            OnPropertyChanged("NextButtonStyle");
            OnPropertyChanged("NextButtonVisibility");
            SetPreviousButtonText();
            OnPropertyChanged("PreviousButtonVisibility");
            SetMainWindowButtonText();
            OnPropertyChanged("MainWindowButtonVisibility");
            OnPropertyChanged("ReopenWizardButtonVisibility");
        }

        /// <summary>
        /// Starts a run only when the page was reached with Next; being shown any other way leaves
        /// the current state untouched.
        /// </summary>
        public override void OnShowPage()
        {
            if (!BaseApp.NextPressed)
                return;

            RefreshPage();
            IsOperationInProgress = true;

            SetProgressPageNameIco();
            // Must run before the taskbar choice below, because it may set IsIndeterminate, which
            // that choice reads.
            SetOperationProgressText();

            if (_hostWindow.TaskbarItemInfo != null)
            {
                if (IsIndeterminate || Wizard.WizardType == ProjectType.CreateVHD || Wizard.WizardType == ProjectType.CreateTrueCryptImage ||
                    Wizard.WizardType == ProjectType.EraseDisc || Wizard.WizardType == ProjectType.CreateRAMDisc)
                    _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                else
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 0;
                }

            }
            _timer.Start();
            // The timer starts before the base call and the started event, so the elapsed count
            // covers the whole operation.
            base.OnShowPage();

            EventAggregator.FireWizardOperationStarted();

            SenderGoogleAnalytics gaSender = new SenderGoogleAnalytics();
            gaSender.SendMessageEvent("Wizards", CurrentWizard.WizardType.ToString(), "Started", 0, false);
        }

        /// <summary>
        /// Clears the taskbar progress so the main window does not keep showing it after the page
        /// is left.
        /// </summary>
        public override void OnHidePage()
        {
            if (_hostWindow.TaskbarItemInfo != null)
                _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;

            base.OnHidePage();
        }

        /// <summary>
        /// While the operation runs, closing is never allowed directly. A silent request is refused
        /// outright, and a confirmed one only sets the cancel flag and shows the wait dialog, which
        /// FinishOp closes once the engine reports the end. After the run, it returns true.
        /// </summary>
        public override bool CanClose(bool silent)
        {
            if (IsOperationInProgress)
            {
                if (silent)
                    return false;
                MessageBoxResult userResult = DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(4377), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (userResult != MessageBoxResult.Yes)
                    return false;

                // Checked again because the operation can finish while the question is open, in
                // which case there is nothing left to cancel.
                if (IsOperationInProgress)
                {
                    _isCanceling = true;
                    WaitDialog.ShowDialogStatic();
                }
                SenderGoogleAnalytics gaSender = new SenderGoogleAnalytics();
                gaSender.SendMessageEvent("Wizards", Wizard.WizardType.ToString(), "Canceled", 0, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With the log hidden, Next waits for the finish; with the log shown, it is blocked only
        /// while a cancel is pending.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (_visibilityLogListView == Visibility.Hidden)
                return IsOperationFinished;
            else
                return !_isCanceling || IsOperationFinished;
        }

        /// <summary>
        /// During a run this becomes a cancel request and returns false; after the run it resets
        /// the page and lets the wizard move on.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            bool res = CanClose(false);
            if (res)
                RefreshPage();

            return res;
        }

        public override bool CanMoveToPreviousPage()
        {
            return true;
        }

        /// <summary>
        /// The Previous button is the Cancel button here, so it goes through the same cancel
        /// prompt.
        /// </summary>
        public override bool MovePrevPageCommandExecute()
        {
            return CanClose(false);
        }

        protected override bool IsNextButtonVisible
        {
            get { return IsOperationFinished; }
        }

        public override bool ReturnsToFirstPage
        {
            get { return true; }
        }

        /// <summary>
        /// Hidden for the listed types, and for the USB wizard while indeterminate; otherwise shown
        /// until the run finishes.
        /// </summary>
        protected override bool IsPreviousButtonVisible
        {
            get
            {
                if (Wizard.WizardType == ProjectType.EraseDisc || Wizard.WizardType == ProjectType.CreateVHD || 
                    Wizard.WizardType == ProjectType.CreateTrueCryptImage || Wizard.WizardType == ProjectType.CreateRAMDisc ||
                    Wizard.WizardType == ProjectType.WritableROM || (IsIndeterminate && Wizard.WizardType == ProjectType.WriteImageUSB))
                    return false;
                else
                    return !IsOperationFinished;
            }
        }

        protected override void SetPreviousButtonText()
        {
            _previousButtonText.TranslationId = 5005; //"Cancel"
        }

        protected override bool IsMainWindowButtonVisible
        {
            get { return false; }
        }

        protected override void SetMainWindowButtonText()
        {
            _mainWindowButtonText.TranslationId = 8460; //"Operation list"
        }

        protected override bool IsReopenWizardButtonVisible
        {
            get { return IsOperationFinished; }
        }

        public ObservableCollection<LogTextItem> LogCollection
        {
            get { return LogTextItems; }
        }


        /// <summary>
        /// Written by OnSetBuferStatus on the UI thread.
        /// </summary>
        public int CurrentBufferStatusPos
        {
            get { return _currentBufferStatusPos; }
            set
            {
                if (_currentBufferStatusPos == value) return;
                _currentBufferStatusPos = value;
                OnPropertyChanged("CurrentBufferStatusPos");
            }
        }

        /// <summary>
        /// Also raises ProgressText, because that getter shows this value as a percentage.
        /// </summary>
        public int CurrentProgressPos
        {
            get { return _currentProgressPos; }
            set
            {
                if (_currentProgressPos == value) return;
                _currentProgressPos = value;
                OnPropertyChanged("CurrentProgressPos");
                OnPropertyChanged("ProgressText");
            }
        }

        /// <summary>
        /// Written by OnProgress; a second property name is raised for the view's bar.
        /// </summary>
        public int CurrentFileProgressPos
        {
            get { return currentFileProgress; }
            set
            {
                if (currentFileProgress == value) return;
                currentFileProgress = value;
                OnPropertyChanged("CurrentFileProgressPos");
                OnPropertyChanged("CurrentFileProgressPosBarPos");
            }
        }

        /// <summary>
        /// While not canceling, text ending in "..." gets the current percentage appended unless
        /// the bar is indeterminate. For example, "Burning in progress..." at 42 reads "Burning in
        /// progress... 42%". The setter compares against the stored text without the percentage.
        /// </summary>
        public string ProgressText
        {
            get
            {
                if (!_isCanceling)
                {
                    if (_progressText != null && _progressText.EndsWith("...") && !IsIndeterminate)
                        return _progressText + String.Format(" {0}%", CurrentProgressPos);
                }
                return _progressText;
            }
            set
            {
                if (_progressText == value) return;
                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        /// <summary>
        /// A change also re-evaluates VisibilitySecondaryProgressBar, which depends on this text
        /// being non-null.
        /// </summary>
        public string ProgressFileText
        {
            get { return progressFileText; }
            set
            {
                if (progressFileText == value) return;
                progressFileText = value;
                OnPropertyChanged("ProgressFileText");
                OnPropertyChanged("VisibilitySecondaryProgressBar");
            }
        }

        private int _result;
        public int Result
        {
            get { return _result; }
            set
            {
                if (_result == value) return;
                _result = value;
                OnPropertyChanged("Result");
            }
        }

        #region Burn & encode messages
        /// <summary>
        /// Polled by the engine; it reports 1 once a cancel has been confirmed.
        /// </summary>
        public void GetIsCanceled(out int pbIsCanceled)
        {
            pbIsCanceled = Convert.ToInt32(_isCanceling);
        }

        /// <summary>
        /// Called on an engine thread. The password dialog is queued on the UI dispatcher and the
        /// caller blocks until it closes, so this must not be called on the dispatcher's own thread
        /// or the wait never ends.
        /// </summary>
        public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
        {
            AutoResetEvent _event = new AutoResetEvent(false);
            string pass = "";
            int res = 0;
            CurrDispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                var window = new DevicePasswordRequest();
                window.Owner = _hostWindow;
                window.ImagePath = Localization.GetString(4198) + " \n" + ImageFile;
                window.ShowDialog();
                if (window.WindowResult == System.Windows.MessageBoxResult.OK)
                {
                    pass = window.Password;
                    res = 1;
                }
                else
                {
                    res = 0;
                }
                _hostWindow.Focus();

                _event.Set();
            }));

            _event.WaitOne();


            // OK gives 1 and the entered password; any other answer gives 0 and an empty string.
            bRet = res;
            Text = pass;
            
        }


        /// <summary>
        /// Runs synchronously on the UI thread. Every non-empty message is logged with the time. A
        /// message equal to localized string 4384 switches to the indeterminate erasing text, one
        /// equal to 4448 shows the tray text, and any other restores normal progress text.
        /// </summary>
        public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    if (Message != "")
                    {
                        LogTextItems.Add(new LogTextItem(Message, DateTime.Now.ToLongTimeString()));
                        if (Message == Localization.GetString(4384))
                        {
                            if (_hostWindow.TaskbarItemInfo != null)
                                _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                            ProgressText = Localization.GetString(8605) + "...";                        // "Erasing stage in progress..."
                            IsIndeterminate = true;
                        }
                        else if (Message == Localization.GetString(4448))
                        {
                            if (_hostWindow.TaskbarItemInfo != null)
                                _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                            if (Wizard.WizardType == ObneVik.ViewModel.Wizards.Base.ProjectType.BurnImage)
                                ProgressText = Localization.GetString(8610) + "...";                    //"Opening media tray..."
                            else
                                ProgressText = Localization.GetString(8609) + "...";                    //"Ejecting the tray..."
                        }
                        else
                        {
                            if (_hostWindow.TaskbarItemInfo != null)
                                _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                            IsIndeterminate = false;
                            SetOperationProgressText();
                        }
                    };
                }));
        }

        public void OnMessageBox(string Message, int MessageType)
        {
            int idResult = 0;

            // The hexadecimal digits of MessageType are read back as a decimal number: 0x24 prints
            // as "24" and becomes 24. A hex digit above 9 would make this parse throw.
            int nMsgType = int.Parse(MessageType.ToString("X"), System.Globalization.NumberStyles.Integer);

            // The last digit picks the buttons: 24 % 10 = 4, MessageBoxButton.YesNo.
            MessageBoxButton buttons = (MessageBoxButton)(nMsgType % 10);

            MessageBoxResult positiveResult;
            if (buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel)
                positiveResult = MessageBoxResult.OK;
            else
                positiveResult = MessageBoxResult.Yes;

            // The remaining digits are read as hex again for the icon: 24 - 4 = 20, parsed as 0x20
            // = 32, MessageBoxImage.Question.
            MessageBoxImage result = (MessageBoxImage)int.Parse((nMsgType - nMsgType % 10).ToString(), System.Globalization.NumberStyles.HexNumber);

             CurrDispatcher.Invoke(DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    if (DTMessageBox.Show(Wizard.WizardWindow, Message, buttons, result) == positiveResult)
                    { 
                        idResult = (int)positiveResult;
                    }
                }));

            // A positive answer reaches the engine as a COMException whose error code is the
            // answer (1 for OK, 6 for Yes); any other answer returns normally.
            if (idResult == (int)positiveResult)
                throw new COMException("", idResult);
        }


        public void OnSetBuferStatus(int nPercent)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    CurrentBufferStatusPos = nPercent;
                }));
        }

        /// <summary>
        /// Combines the stage and the stage's own percentage: overall = 100*(stage-1)/stages in
        /// integer division plus percent/stages. Stage 2 of 3 at 50% gives 33 + 16.67, truncated to
        /// 49.
        /// </summary>
        private void SetProgress(double nPercent)
        {
            int procent = 0;
            if (m_nMaxStages != 0)
            {
                procent = (int)(100 * (m_nStage - 1) / m_nMaxStages + (nPercent) / m_nMaxStages);

                // The estimate's start time is taken on the first call and again whenever the
                // overall percentage is 0.
                if (_ticksCounter == 0 || procent == 0)
                {
                    _ticksCounter = Environment.TickCount;
                }

                // Past 3%, remaining time = elapsed*100/percent - elapsed; 20 seconds at 10% gives
                // 200 - 20 = 180 seconds left.
                if (procent > 3)
                {
                    _leftSecs = (Environment.TickCount - _ticksCounter) / 1000;
                    _leftSecs = _leftSecs * 100 / procent - _leftSecs;
                    OnPropertyChanged("TimeLeftStr");
                }
            }

            CurrentProgressPos = procent;
            if (_hostWindow.TaskbarItemInfo != null)
                _hostWindow.TaskbarItemInfo.ProgressValue = (double)procent / 100;
        }

        /// <summary>
        /// Waits for the update on the UI thread, so the engine's progress calls are serialized
        /// with the page's state.
        /// </summary>
        public void OnSetProgress(double nPercent)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    SetProgress(nPercent);
                }));
        }

        public void SetMaxStages(int nMaxStages)
        {
            m_nMaxStages = nMaxStages;
        }

        public void SetCurrentStage(int nStage)
        {
            m_nStage = nStage;
        }

        public void GetMaxStages(out int pnMaxStages)
        {
            pnMaxStages = m_nMaxStages;
        }

        public void GetCurrentStage(out int pnStage)
        {
            pnStage = m_nStage;
        }

        /// <summary>
        /// Ends a run on the UI thread. It closes any wait dialog, clears the running flags, fires
        /// the completion events, stops timer and animations, and then records success or failure
        /// in the log, taskbar, analytics and result text before re-enabling the buttons.
        /// </summary>
        private void FinishOp(int result)
        {
            WaitDialog.TryCloseWaitDialog();

            IsOperationFinished = true;
            IsOperationInProgress = false;

            // A cancel counts as a run that closes with failure even if the engine reports 0.
            bool closewindow = _isCanceling || result != 0;
            if (Wizard.WizardType == ProjectType.ConvertImage)
            {
                // Unlike the other type-specific events, the conversion event is given the current
                // stage instead of the result.
                EventAggregator.FireConvertFinished(closewindow, m_nStage);
            }
            if (Wizard.WizardType == ProjectType.GrabImage)
            {
                EventAggregator.FireMakeDiscImageFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.CreateVHD)
            {
                EventAggregator.FireCreateVHDFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.CreateTrueCryptImage)
            {
                EventAggregator.FireCreateTrueCryptFinished(closewindow, result);
            }

            if (Wizard.WizardType == ProjectType.BurnData)
            {
                EventAggregator.FireBurnDataFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.BurnAudio)
            {
                EventAggregator.FireBurnAudioFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.EditDataImage)
            {
                EventAggregator.FireEditDataImageFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.CreateDataImage)
            {
                EventAggregator.FireCreateDataImageFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.EditAudioImage)
            {
                EventAggregator.FireEditAudioImageFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.CreateAudioImage)
            {
                EventAggregator.FireCreateAudioImageFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.WriteProtectedData)
            {
                EventAggregator.FireWriteProtectedDataFinished(closewindow, result);
            }
            if (Wizard.WizardType == ProjectType.WritableROM)
            {
                EventAggregator.FireWritableRomCreationFinished(Wizard, closewindow, result);
            }

            // The completion events receive the engine's own result, before the override below can
            // change it to 1.
            EventAggregator.FireWizardOperationFinished(Wizard.WizardType, closewindow, result);

            Result = result;
            _timer.Stop();
            if(discAnimated != null) discAnimated.Stop();
            if (ramAnimated != null) ramAnimated.Stop();

            string oldTitle = _hostWindow.Title;

            // The title is saved before the flash and restored at the end, so the main window's
            // caption is the same after the run as before.
            WindowExtensions.FlashWindow(_hostWindow, 5);
            // An indeterminate run has no real percentage, so the bar is filled to 100 once it
            // ends.
            if (IsIndeterminate)
            {
                IsIndeterminate = false;
                CurrentProgressPos = 100;
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 1.0;
                }
            }
            // A cancel, a nonzero result, or a last log line equal to localized string 4410 (with
            // more than one line logged) all turn the result into 1, so such a run takes the
            // failure branch below.
            if (closewindow || (LogTextItems.Count > 1 && LogTextItems.ElementAt(LogTextItems.Count - 1).logText == Localization.GetString(4410)))
                Result = result = 1;
            if (result == 0)
            {
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 1.0;
                }
                if (Wizard.WizardType != ProjectType.ScanThisPC)    //в лог про кол-во найденных не нужно выводить, потому что это лишняя инфа для юзера
                    LogTextItems.Add(new LogTextItem(Localization.GetString(4375), DateTime.Now.ToLongTimeString()));
                OnPropertyChanged("ProgressText");
                OnPropertyChanged("VisibilityFinished");
                CurrentProgressPos = 100;
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 1.0;
                }
                
                SenderGoogleAnalytics gaSender = new SenderGoogleAnalytics();
                gaSender.SendMessageEvent("Wizards", CurrentWizard.WizardType.ToString(), "Success", 0, false);

            }
            else
            {
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                }
                LogTextItems.Add(new LogTextItem(Localization.GetString(4426), DateTime.Now.ToLongTimeString()));
                OnPropertyChanged("ProgressText");
                IsFailed = true;

                // A canceled run is still logged and shown as failed, but only a real failure is
                // sent to analytics.
                if (!_isCanceling)
                {
                    SenderGoogleAnalytics gaSender = new SenderGoogleAnalytics();
                    gaSender.SendMessageEvent("Wizards", CurrentWizard.WizardType.ToString(), "Failed", 0, false);
                }


            }

            SetOperationFinishedText(result);

            _hostWindow.Title = oldTitle;

            // Re-enabled only now; RefreshPage disabled them for the length of the run.
            FirstStepEnabled = true;
            CloseEnabled = true;
            RefreshButtons();
        }

        /// <summary>
        /// Waits for FinishOp on the UI thread before returning to the engine.
        /// </summary>
        public void OnFinish(int result)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    FinishOp(result);
                }));
        }


        /// <summary>
        /// Shown only for the USB wizard; the initial empty ProgressFileText is non-null, so it
        /// counts.
        /// </summary>
        public Visibility VisibilitySecondaryProgressBar
        {
            get
            {
                if (Wizard.WizardType == ObneVik.ViewModel.Wizards.Base.ProjectType.WriteImageUSB && ProgressFileText != null)
                    return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }
        #endregion


        #region CreateDataImage & CreateAudioImage
        /// <summary>
        /// Stores the name of the file being processed for the secondary line.
        /// </summary>
        public void OnSetLogEvent(string bsLogCurrentFile)
        {
            ProgressFileText = bsLogCurrentFile;
        }

        /// <summary>
        /// Sector 250 of 1000 gives 25.
        /// </summary>
        public void OnProgress(long nCurrentSector, long nTotalPos)
        {
            // A total of 0 (nothing known yet) reads as no progress rather than an undefined division.
            CurrentFileProgressPos = nTotalPos > 0 ? (int)(nCurrentSector * 100.0 / nTotalPos) : 0;
        }

        /// <summary>
        /// Same answer as GetIsCanceled, under the name the image-building callbacks use.
        /// </summary>
        public void OnCheckCancel(out int pbIsCanceled)
        {
            pbIsCanceled = Convert.ToInt32(_isCanceling);
        }
        #endregion

        #region DsScaner

        public Dictionary<string, string> OperationDescriptionDictionary { 
            get => _operationDescriptionDictionary; 
            set
            {
                if (_operationDescriptionDictionary == value)
                    return;
                _operationDescriptionDictionary = value;
                OnPropertyChanged("OperationDescriptionDictionary");
            } 
        }

        private Dictionary<string, string> _operationDescriptionDictionary;

        /// <summary>
        /// Unlike OnFinish, this queues FinishOp on the application dispatcher and returns without
        /// waiting.
        /// </summary>
        public void OnActionFinished(int result)
        {
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                FinishOp(result);
            });
        }

        /// <summary>
        /// The cancel flag goes back to the caller before the progress update, so each report can
        /// also stop the action.
        /// </summary>
        public void OnActionProcess(int percents, out int isCanceling)
        {
            if (_isCanceling)
                isCanceling = 1;
            else
                isCanceling = 0;

            CurrDispatcher.Invoke(DispatcherPriority.Normal,
            new ThreadStart(delegate
            {
                // The scanner has no stages; with m_nMaxStages at 0, SetProgress leaves the bar at
                // 0.
                SetProgress(percents);
            }));
        }
        #endregion

        /// <summary>
        /// Sets the page title and small icon for the wizard type. Types not listed keep whatever
        /// was set before, and the writable-ROM case changes only the title.
        /// </summary>
        public void SetProgressPageNameIco()
        {
            switch (Wizard.WizardType)
            {
                case ProjectType.BurnImage:
                    WizardPageName = Localization.GetString(8642);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallBurnImage") as ImageSource;
                    break;
                case ProjectType.GrabImage:
                    WizardPageName = Localization.GetString(8640);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallMakeImage") as ImageSource;
                    break;
                case ProjectType.CopyDisc:
                    WizardPageName = Localization.GetString(8643);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCopyDisc") as ImageSource;
                    break;
                case ProjectType.EraseDisc:
                    WizardPageName = Localization.GetString(8644);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallEraseDisc") as ImageSource;
                    break;
                case ProjectType.CreateVHD:
                    WizardPageName = Localization.GetString(8445);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCreateVHD") as ImageSource;
                    break;
                case ProjectType.CreateTrueCryptImage:
                    WizardPageName = Localization.GetString(8862);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCreateTrueCrypt") as ImageSource;
                    break;
                case ProjectType.ConvertImage:
                    WizardPageName = Localization.GetString(8641);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallConvertImage") as ImageSource;
                    break;
                case ProjectType.BurnData:
                    WizardPageName = Localization.GetString(8466);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallBurnData") as ImageSource;
                    break;
                case ProjectType.BurnAudio:
                    WizardPageName = Localization.GetString(8469);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallBurnAudio") as ImageSource;
                    break;
                case ProjectType.CreateDataImage:
                case ProjectType.CreateAudioImage:
                    WizardPageName = Localization.GetString(8472);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallEditImage") as ImageSource;
                    break;
                case ProjectType.CreateRAMDisc:
                    WizardPageName = Localization.GetString(8740);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCreateRam") as ImageSource;
                    break;
                case ProjectType.WriteImageUSB:
                    WizardPageName = Localization.GetString(8477);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallWriteImageUSB") as ImageSource;
                    break;
                case ProjectType.WriteProtectedData:
                    WizardPageName = Localization.GetString(8850);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallWriteProtectedData") as ImageSource;
                    break;
                case ProjectType.WritableROM:
                    {
                        WizardPageName = Localization.GetString(8876);
                        break;
                    }
            }
        }
    }
}
