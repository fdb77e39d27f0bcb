/*
 * Hosts the application's main window. After construction, most setup is deferred to the
 * ContentRendered event. That handler binds the singleton main view model, opens the main wizard
 * catalog, may show a trial offer overlay and a first-run guide, and starts an asynchronous
 * license check whose callbacks refresh the license views and re-check the offer. Window messages
 * pass through WndProcVirtual: a restore request replays the command-line action into the matching
 * wizard, and a colorization change reapplies the theme. Shell integration is reconciled with the
 * license in CheckFeatures, both at render time and whenever the license state is saved. The
 * registry holds the offer throttle, the first-run flag and hardware report markers.
 */
using System.Windows;
using DotNetCommon;
using System.Timers;
using DotNetCommon.Interfaces;
using ObneVik.MainWindow.Base;
using ObneVik.View.Controls;
using ObneVik.ViewModel;
using System;
using System.Windows.Input;
using ObneVik.View.SecondaryWindows;
using System.Collections.ObjectModel;
using JalraLia.NET.Common.Utils;
using System.Diagnostics;
using System.Reflection;
using DotNetCommon.Utils;
using System.Collections.Specialized;
using DotNetCommon.App;
using EngineLib;
using DotNetCommon.ViewModel.Wizards.Base;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using static ObneVik.Utils.EngineHelper;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;
using System.Management;

namespace ObneVik.MainWindow
{
    /// <summary>
    /// Представляет главное окно приложения.
    /// </summary>
    public partial class DTLiteMainWindow : DTLiteUltraBaseWindow
    {
        #region Fields

        /// <summary>
        /// Size limits in device-independent units; while the first-run guide is shown, the window
        /// is forced to the minimum width and height.
        /// </summary>
        public const double MAIN_WINDOW_MIN_WIDTH  = 784;
        public const double MAIN_WINDOW_MAX_WIDTH  = 1290;
        public const double MAIN_WINDOW_MIN_HEIGHT = 635;
        public const double MAIN_WINDOW_MAX_HEIGHT = 640;
        public const double MAIN_WINDOW_DEFAULT_WIDTH = 954;
        public const double MAIN_WINDOW_DEFAULT_HEIGHT = 635;
        /// <summary>
        /// One-shot delay timer, created only on first run; its handler stops and closes it on the
        /// first tick.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Window message for a change of the desktop composition colour; WndProcVirtual uses it to
        /// keep the theme in sync.
        /// </summary>
        private const int WM_DWMCOLORIZATIONCOLORCHANGED = 0x320;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DTLiteMainWindow" />.
        /// </summary>
        public DTLiteMainWindow()
            : base(null)
        {
            InitializeComponent();

            // Publishes this window as the static main window reference that
            // ExecuteCommandLineParameters later uses to reach the view model.
            DTLiteUltraBaseApp.m_MainWnd = this;

            // The version comes from the file version resource of the executing assembly, and only
            // its major and minor parts go into the title.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            this.Title = "DAEMON Tools Lite " + fileVersionInfo.ProductMajorPart + "." + fileVersionInfo.ProductMinorPart;

            // Most initialization waits until the window content is first rendered; see
            // OnContentRendered.
            this.ContentRendered += OnContentRendered;

            // CheckFeatures also runs on every saved license state, so shell extensions follow
            // license changes made after startup.
            EventAggregator.OnLicenseStateSavedAndReady += CheckFeatures; //нужно для правильного состояния win-integration
        }

        protected override void FixMinHeightWidthAccordingToDPIAndResolution()
        {
            // Nothing. Отказадаемся от этой лажи, которая обрезала минимальный размер окна и поэтому портила смысл использования ScrollViewer
        }

        #endregion Constructors

        /// <summary>
        /// Read from SystemParameters on every access, so it reflects the current system setting
        /// rather than a cached value.
        /// </summary>
        public bool IsHighContrastTheme => SystemParameters.HighContrast;

        /// <summary>
        /// Returns zero for every message and never sets handled; only the restore request and the
        /// colorization message trigger work here.
        /// </summary>
        protected override IntPtr WndProcVirtual(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == RestoreWindow)
            {
                // The restore request carries the action code in wParam. Its string argument, a
                // path or feature id, is read from the registry, because the message itself only
                // carries integers.
                BaseApp.commandLineParam = (BaseApp.CommandLineParam)((Int32)wParam);
                BaseApp.commandLineAdditionalParam = RegistryHelper.GetString("CommandLine", "CommandLineAddArg", "");
                ExecuteCommandLineParameters();
            }

            // Change theme color to actual system color when the color is changed
            else if (msg == WM_DWMCOLORIZATIONCOLORCHANGED)
            {
                ObneVik.ViewModel.ThemeManager.Instance.SetCurrentTheme();
            }
            
            return IntPtr.Zero;
        }

        #region Private methods
        /// <summary>
        /// Returns true when no parseable timestamp is stored, when the stored next-allowed moment
        /// has passed, or when the stored product version differs from the fixed version string.
        /// The timestamp is milliseconds since the Unix epoch in UTC and is converted to local time
        /// before comparing with DateTime.Now. For example, a value that CheckAndShowTrialOffer
        /// wrote 30 days ago now equals the current moment, so the offer becomes due again.
        /// </summary>
        private Boolean NeedToShowTrialOffer()
        {
            Double timestamp;
            if (Double.TryParse(RegistryHelper.GetString("Config", "OfferDate", ""), out timestamp))
            {
                Boolean sameVersion = RegistryHelper.GetString("Config", "OfferProductVersion", "") == "10.14.0.1546";
                var offerDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timestamp);
                offerDate = offerDate.ToLocalTime();
                return offerDate < DateTime.Now || !sameVersion;
            }

            // A missing or non-numeric OfferDate lets the offer show.
            return true;
        }

        /// <summary>
        /// Collects features that are not activated but still have trial days left, using a regular
        /// activation check from the engine. The offer appears only if NeedToShowTrialOffer allows
        /// it and the list is non-empty. This runs at first render and again after each license
        /// check via UpdateLicense, so the registry throttle is what stops repeats.
        /// </summary>
        private void CheckAndShowTrialOffer()
        {
            if (NeedToShowTrialOffer())
            {
                ObservableCollection<HardOffer> offers = new ObservableCollection<HardOffer>();
                string offerId;
                TCheckingResultInfo crInfo = new TCheckingResultInfo();
                DaemonEngine.CheckActivation(TCheckType.Regular, out crInfo);
                for (int i = 0; i < crInfo.FeaturesCount; i++)
                {
                    // Feature ids arrive as ushort arrays and are converted to strings for use as
                    // offer ids.
                    offerId = DSUtils.GetStringFromUshortArray(crInfo.FeaturesStates[i].pszFeatureId);
                    if (crInfo.FeaturesStates[i].licenseStatus == FeatureLicenseStatus.flsNotActivated &&
                        crInfo.FeaturesStates[i].TrialDaysLeft > 0)
                    {
                        HardOffer hardOffer = new HardOffer();
                        hardOffer.Id = offerId;
                        offers.Add(hardOffer);
                    }
                }

                // The next allowed moment is written before the page is shown. A later call, such
                // as from UpdateLicense after the async license check, then sees a future date
                // with the same version and skips the offer.
                if (offers.Count > 0)
                {
                    //выставляем ограничение на показ хардофера — не чаще чем раз в 30 дней
                    RegistryHelper.SetString("Config","OfferDate", (DateTime.Now.AddDays(30).ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString());
                    RegistryHelper.SetString("Config", "OfferProductVersion", "10.14.0.1546");

                    // Registers a message by a fixed string id and posts it to handle 0xFFFF with
                    // wParam 1 before the offer page appears.
                    uint closeEvent = BaseApp.RegisterWindowMessage("{0096367B-A96C-4803-91A0-733D59AB6220}");
                    BaseApp.PostMessage(new IntPtr(0xFFFF), closeEvent, 1, 0);

                    // The offer page overlays MainGrid, and the main content stays disabled until
                    // the page raises OnFinished, which removes it and re-enables the content.
                    HardOffersPage licensePage = new HardOffersPage(offers);
                    MainGrid.Children.Add(licensePage);
                    content.IsEnabled = false;
                    licensePage.OnFinished += delegate ()
                    {
                        MainGrid.Children.Remove(licensePage);
                        content.IsEnabled = true;
                    };
                }
            }
        }

        #endregion Private methods

        /// <summary>
        /// Dispatches the action in BaseApp.commandLineParam, with commandLineAdditionalParam as
        /// its argument. A buy request tries the feature when a trial is possible and buys it
        /// otherwise; wizard actions open the matching wizard on the home host of the main view
        /// model. Values not listed do nothing. It casts the DataContext of the stored main window,
        /// so OnContentRendered must already have set the view model.
        /// </summary>
        public void ExecuteCommandLineParameters()
        {
            if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpBuy)
            {
                if (BaseApp.FeatureCanBeTrial(BaseApp.commandLineAdditionalParam))
                {
                    BaseApp.TryFeature(BaseApp.commandLineAdditionalParam);
                }
                else
                {
                    BaseApp.BuyFeature(BaseApp.commandLineAdditionalParam);
                }
            }
            else if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpEditImage)
            {
                ((DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext).HomeHost.Model.CreateEditImageWizard(BaseApp.commandLineAdditionalParam, ProjectType.pjtEditImageWizard);
            }
            else if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpBurnImage)
            {
                ((DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext).HomeHost.Model.CreateBurnWizard(BaseApp.commandLineAdditionalParam);
            }
            else if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpConvertImage)
            {
                // The convert wizard takes a collection, so the single path is wrapped in one.
                StringCollection stringCollection = new StringCollection();
                stringCollection.Add(BaseApp.commandLineAdditionalParam);
                ((DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext).HomeHost.Model.CreateConvertWizard(stringCollection);
            }
            else if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpCreateImage)
            {
                StringCollection tmpCollection = new StringCollection();
                // For image creation the paths come from a serialized map in the registry, not
                // from the single additional argument.
                String input = RegistryHelper.GetString("CommandLine", "PathsForImage", "");
                if (!String.IsNullOrEmpty(input))
                {
                    SerializableMap skeepedFiles = new SerializableMap();
                    skeepedFiles.LoadMap(input);
                    bool isThere = false;
                    String index = "";
                    Int32 i = 0;
                    // Reads keys "0", "1", "2" and so on in order, stopping at the first missing
                    // key. For example, a map with keys 0, 1 and 3 yields only the first two
                    // paths. With no stored value the collection stays empty and the wizard still
                    // opens.
                    do
                    {
                        isThere = false;
                        if (skeepedFiles.GetValue(i.ToString(), out index))
                        {
                            i++;
                            isThere = true;
                            tmpCollection.Add(index);
                        }
                    }
                    while (isThere);
                }
                ((DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext).HomeHost.Model.CreateCreateImageWizard(tmpCollection);
            }
            else if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpGrabDisc)
            {
                ((DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext).HomeHost.Model.CreateGrabDiskWizard(BaseApp.commandLineAdditionalParam);
            }
            else if (BaseApp.commandLineParam == BaseApp.CommandLineParam.cpRam)
            {
                ((DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext).HomeHost.Model.CreateRamWizard(BaseApp.commandLineAdditionalParam);
            }
        }

        /// <summary>
        /// Attached to MouseDown only while the first-run guide is shown. DragMove is called only
        /// for the left button, because WPF requires the left button to be down during DragMove.
        /// </summary>
        private void DT10FirstRunGuide_MouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (mouseButtonEventArgs.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        #region Events

        /// <summary>
        /// Runs the deferred startup in a fixed order. The application finishes initialization
        /// before the singleton view model is bound; then the main catalog is activated and the
        /// full-window template applied. MainGrid stays hidden while the trial offer and first-run
        /// guide overlays are added, then becomes visible. License callbacks are assigned before
        /// the async check starts.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            ((DotNetCommon.BaseApp)Application.Current).FinishInitialization();
            
            SetDataContext(DTLiteUltraMainWindowVM.Instance);
            ((DTLiteUltraMainWindowVM)DataContext).ActivateWizardCatalog(WizardCatalogType.MainPage);
            content.ContentTemplate = (DataTemplate)Resources["FullWindowTemplate"];
            
            this.CanRestoreWindow = true;
            MainGrid.Visibility = Visibility.Hidden;
            
            CheckAndShowTrialOffer();

            //first run?
            if (RegistryHelper.GetBool("Config", "ApplicationFirstRun", true))
            {
                // Resize mode and actual width are saved so OnFinished can restore them; the
                // height is not restored and stays at the minimum.
                var curResizeMode = this.ResizeMode;
                var curWidth = this.ActualWidth;
                
                this.WindowState = WindowState.Normal;
                this.ResizeMode = ResizeMode.NoResize;
                this.Width = MAIN_WINDOW_MIN_WIDTH;
                this.Height = MAIN_WINDOW_MIN_HEIGHT;
                var guide = new DT10FirstRunGuide();
                MainGrid.Children.Add(guide);
                // The guide receives window key presses directly; both handlers are removed in
                // OnFinished so they do not outlive the guide.
                this.KeyUp += guide.DT10FirstRunGuide_OnKeyUp;
                this.MouseDown += DT10FirstRunGuide_MouseLeftButtonDown;

                guide.OnFinished += delegate ()
                {
                    this.KeyUp -= guide.DT10FirstRunGuide_OnKeyUp;
                    this.MouseDown -= DT10FirstRunGuide_MouseLeftButtonDown;
                    MainGrid.Children.Remove(guide);
                    this.ResizeMode = curResizeMode;
                    this.Width = curWidth;
                };

                // Fires once after 3000 ms. System.Timers.Timer raises Elapsed on a thread-pool
                // thread, and the handler only reads the network device count and sends it as an
                // analytics event. A COMException while reading the count just skips the report.
                _timer = new Timer(3000);
                _timer.Elapsed += (source, eea) =>
                {
                    _timer.Stop();
                    _timer.Close();
                    try
                    {
                        var devCount = BaseDSServiceApp.networkDeviceManager.DeviceCount;
                        SenderGoogleAnalytics.SendMessageEvent("GUI", "CatchDevices", devCount.ToString());
                    }
                    catch (COMException) { } //Не удалось получить список Catch-устройств, ничего страшного
                };
                _timer.Start();
            }

            MainGrid.Visibility = Visibility.Visible;

            // Written only when absent, so a value changed later is not overwritten on the next
            // start.
            if (!RegistryHelper.ValueExists("GuiNamespace", "CatchAnnouncement"))
            {
                RegistryHelper.SetValue("GuiNamespace", "CatchAnnouncement", true);
            }

            // Both license callbacks point at UpdateLicense, so the views refresh and the offer is
            // re-evaluated whichever callback the license object invokes.
            BaseApp.m_License.PreCheckActivationResult = UpdateLicense;
            BaseApp.m_License.PreEndCheckUpdate = UpdateLicense;
            BaseApp.m_License.CheckLicenseAsync();

            // Deletes the HWInfo key, under which SendHWInfo records the adapters and processors
            // it has already reported.
            RemoveObsoleteHWInfo();
            // Seeds the cached flag with the current state, so CheckFeatures below does not turn
            // shell extensions on again when the feature was already active at startup.
            isIntegrationFeatureActivated = BaseApp.IsFeatureActivated("win-integration");
            CheckFeatures();

            PrepareTransparency();
        }

        public void RemoveObsoleteHWInfo()
        {
            RegistryHelper.DeleteKey("HWInfo");
        }

        /// <summary>
        /// Queries graphics adapters and processors through WMI and reports each name not yet
        /// recorded under HWInfo, storing its description in the registry and sending it as an
        /// analytics event. Adapter memory is AdapterRAM in bytes divided by 1024 twice; for
        /// example, 2147483648 gives "Name 2048MB". The adapter count is sent only when it differs
        /// from the stored count. Any exception ends the whole method, so later steps, including
        /// the processor pass, may be skipped.
        /// </summary>
        public static void SendHWInfo()
        {
            try
            {
                Int32 number = 0;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, AdapterRAM FROM Win32_VideoController"))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                using (obj)
                {
                    String name = obj["Name"].ToString();
                    String description = name;

                    if (obj["AdapterRAM"] != null)
                    {
                        Double memory = double.Parse(obj["AdapterRAM"].ToString()) / 1024 / 1024;
                        //Если видиокарта не шарит память, то адаптер рам получается в 0 или в 4095, нужно искать в других местах
                        if ((Int32)memory == 4095 || ((Int32)memory == 0))
                        {
                            using (RegistryKey subkeysControlClass = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Class\\{4d36e968-e325-11ce-bfc1-08002be10318}"))
                            {
                                try
                                {
                                    if (subkeysControlClass != null)
                                    {
                                        String[] subKeys = subkeysControlClass.GetSubKeyNames();
                                        if (subKeys.Length != 0)
                                        {
                                            // Each subkey's four description values are compared
                                            // with the WMI name. A subkey missing any of them
                                            // throws on ToString and is skipped by the inner
                                            // catch. The last matching subkey with qwMemorySize
                                            // sets the memory; if none matches, the 0 or 4095
                                            // value is kept.
                                            foreach (String subKey in subKeys)
                                            {
                                                try
                                                {
                                                    using (RegistryKey classKey = subkeysControlClass.OpenSubKey(subKey))
                                                    {
                                                        String Device = classKey.GetValue("Device Description").ToString();
                                                        String DriverDesc = classKey.GetValue("DriverDesc").ToString();
                                                        String AdapterString = classKey.GetValue("HardwareInformation.AdapterString").ToString();
                                                        String ChipType = classKey.GetValue("HardwareInformation.ChipType").ToString();

                                                        if (Device == name || DriverDesc == name || AdapterString == name || ChipType == name)
                                                        {
                                                            Object regRAM = classKey.GetValue("HardwareInformation.qwMemorySize");
                                                            if (regRAM != null)
                                                            {
                                                                memory = double.Parse(regRAM.ToString()) / 1024 / 1024;
                                                            }

                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }

                            }
                        }
                        // The MB figure uses the default double format, so a non-integral value
                        // keeps its fraction.
                        description += " " + memory.ToString() + "MB";
                    }

                    // Only names without an existing key are reported, so each adapter is sent
                    // once until the HWInfo key is removed.
                    if (!RegistryHelper.KeyExists("HWInfo\\VideoAdapters", name))
                    {
                        RegistryHelper.SetString("HWInfo\\VideoAdapters\\" + name, "Info", description);
                        SenderGoogleAnalytics.SendMessageEvent("GUI", "VideoAdapter", description);
                    }
                    // Counts every adapter returned, including ones already recorded.
                    number++;
                }
                if (number != RegistryHelper.GetValue("HWInfo\\VideoAdapters", "Number", 0))
                {
                    RegistryHelper.SetValue("HWInfo\\VideoAdapters", "Number", number);
                    SenderGoogleAnalytics.SendMessageEvent("GUI", "VideoAdapterNumber", number.ToString());
                }

                // Processors are reported the same way but without a count; for example,
                // MaxClockSpeed 3400 gives "Name 3400MHz".
                using (ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("SELECT Name, MaxClockSpeed FROM Win32_Processor"))
                using (ManagementObjectCollection results2 = searcher2.Get())
                foreach (ManagementObject obj in results2)
                using (obj)
                {
                    String name = obj["Name"].ToString();
                    String description = name;


                    if (obj["MaxClockSpeed"] != null)
                    {
                        Double frequency = double.Parse(obj["MaxClockSpeed"].ToString());
                        description += " " + frequency.ToString() + "MHz";
                    }

                    if (!RegistryHelper.KeyExists("HWInfo\\Processors", name))
                    {
                        RegistryHelper.SetString("HWInfo\\Processors\\" + name, "Info", description);
                        SenderGoogleAnalytics.SendMessageEvent("GUI", "Processor", description);
                    }
                }
            }
            catch (Exception)
            {
                //Не хватило каких-то прав, не отправляем сообщение.
            }
        }

        /// <summary>
        /// Refreshes the feature and license views of the main view model, then re-runs the trial
        /// offer check against the refreshed state.
        /// </summary>
        public override void UpdateLicense()
        {
            MainWindowVM.LicenseViewModel.RefreshFeatures(false);
            MainWindowVM.LicenseViewModel.RefreshLicenseInfo();
            CheckAndShowTrialOffer();
        }

        /// <summary>
        /// Remembers whether shell extensions were turned on for an active integration feature, so
        /// TurnOnShellExtensions runs once per activation rather than on every license event.
        /// </summary>
        private bool isIntegrationFeatureActivated = false;

        /// <summary>
        /// Without the feature, shell extension registration is disabled and the cached flag
        /// cleared; on a change to activated, extensions are turned on once. If ShellUtils then
        /// reports that registration must change, the requested state goes to the admin operations
        /// decider. The recheck event fires in every case.
        /// </summary>
        private void CheckFeatures()
        {
            if (!BaseApp.IsFeatureActivated("win-integration"))
            {
                //если фичи нет, то регистрировать не нужно
                isIntegrationFeatureActivated = false;

                ShellUtils.DisableShellExtensionsRegistration();
            }
            else if (!isIntegrationFeatureActivated)
            {
                isIntegrationFeatureActivated = true;
                ShellUtils.TurnOnShellExtensions();
            }

            Boolean shouldChangeState;
            if (ShellUtils.IsShellExtensionsNeedChangeState(out shouldChangeState))
            {
                BaseApp.AdminOperationsDecider.RegisterShellExtensions(shouldChangeState);
            }

            EventAggregator.FireRecheckWinIntegration();
        }
        #endregion Events
    }

    #region DTLiteMainWindowFactory

    /// <summary>
    /// Gives code that works through IMainWindowFactory a new main window on each call; each window
    /// sets itself as the static main window when constructed.
    /// </summary>
    internal class DTLiteMainWindowFactory : IMainWindowFactory
    {

        #region Methods

        /// <summary>
        /// Создаёт и возвращает новое главное окно приложения.
        /// </summary>
        /// <returns>новое главное окно приложения.</returns>
        public BaseMainWindow CreateMainWindow()
        {
            return new DTLiteMainWindow();
        }

        #endregion Methods
    }

    #endregion DTLiteMainWindowFactory
}
