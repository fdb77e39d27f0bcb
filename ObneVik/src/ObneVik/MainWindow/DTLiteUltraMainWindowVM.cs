/*
 * Drives the main window of the desktop app. One view model instance, built lazily by Instance,
 * holds the hosts for local devices, network devices, the image catalog, network device file
 * browsing and the wizard host, and decides which of their views fills the main content area.
 * Sidebar and menu commands either open a wizard through the shared wizard host and show the
 * wizard panel, or switch to a wizard catalog page. EventAggregator events subscribed in InitVM
 * carry the rest of the navigation: going back from a wizard, changes of the shown content,
 * opening and closing network device pages, and application shutdown. Actions that call the
 * network device manager catch COMException and report the service stopped through
 * BaseDSServiceApp.OnServiceStopped, while the can-execute checks treat it as not started.
 */
using DotNetCommon;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using System;
using System.Windows;
using ObneVik.View.NetworkDevices;
using ObneVik.View.WizardControls;
using DotNetCommon.Licensing;
using DotNetCommon.App;
using ObneVik.ViewModel;
using ObneVik.ViewModel.NetworkDeviceFiles;
using ObneVik.View.ImageCatalog;
using DotNetCommon.Structs;
using System.Windows.Input;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.ImageCatalog;
using ObneVik.ViewModel.ImageCatalog.Items;
using DotNetCommon.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Pages;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.Localization;
using ElriNex;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;
using EngineLib;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace ObneVik.MainWindow
{
    /// <summary>
    /// CurrentContent, WizardHost, WizardContainerControl and LicenseViewModel are inherited from
    /// BaseMainWindowVM; this class only assigns and compares them.
    /// </summary>
    public class DTLiteUltraMainWindowVM : BaseMainWindowVM
    {
        #region Def variables
        private DevicesViewModel _devicesHost;
        private ViewModelPair<CatalogListViewModel> _imageCatalogHost;
        private ViewModelPair<DTLiteUltraWizardHost> _homeHost;
        private ViewModelPair<NetDevicesListViewModel> _netDeviceListHost;
        private NetworkDevicesViewModel _networkDevicesHost;
        /// <summary>
        /// Each command field stays null until its property is first read; the property then builds
        /// the RelayCommand once and returns that same object on later reads.
        /// </summary>
        private RelayCommand<string> _showHelp;
        private RelayCommand _checkForUpdateCommand;
        private RelayCommand _addNetworkDevice;
        private RelayCommand _refreshNetworkDevices;
        private RelayCommand _networkDevices;
        private RelayCommand _preferencesCatch;
        private RelayCommand _mainPageCatalogCommand;
        private RelayCommand _drivesCatalogCommand;
        private RelayCommand _settingsCatalog;
        private RelayCommand _imageEditorCatalog;
        private RelayCommand _burnCatalog;
        private RelayCommand _vhdCatalog;
        private RelayCommand _uSBCatalog;
        private RelayCommand _addDriveCommand;
        private RelayCommand _iSCSIView;
        private RelayCommand _preferencesGeneral;
        private RelayCommand _preferencesIntegration;
        private RelayCommand _preferencesConnection;
        private RelayCommand _preferencesConfirmation;
        private RelayCommand _preferencesCustomFolders;
        #endregion
        /// <summary>
        /// Holds the single instance once Instance has built it.
        /// </summary>
        private static DTLiteUltraMainWindowVM _instance;

        #region Properties

        public DevicesViewModel DevicesHost
        {
            get => _devicesHost;
            private set
            {
                // PropertyChanged is raised only for a different reference, so assigning the same
                // host again notifies nothing.
                if (_devicesHost == value)
                    return;

                _devicesHost = value;
                OnPropertyChanged(nameof(DevicesHost));
            }
        }

        public NetworkDevicesViewModel NetworkDevicesHost
        {
            get => _networkDevicesHost;
            // Unlike the other host properties this setter is public; it keeps the same
            // same-reference check.
            set
            {
                if (_networkDevicesHost == value)
                    return;

                _networkDevicesHost = value;
                OnPropertyChanged(nameof(NetworkDevicesHost));
            }
        }

        public ViewModelPair<CatalogListViewModel> ImageCatalogHost
        {
            get => _imageCatalogHost;
            private set
            {
                if (_imageCatalogHost == value)
                    return;

                _imageCatalogHost = value;
                OnPropertyChanged(nameof(ImageCatalogHost));
            }
        }

        public ViewModelPair<NetDevicesListViewModel> NetDeviceListHost
        {
            get => _netDeviceListHost;
            private set
            {
                if (_netDeviceListHost == value)
                    return;

                _netDeviceListHost = value;
                OnPropertyChanged(nameof(NetDeviceListHost));
            }
        }

        /// <summary>
        /// Read from BaseApp on every get with no field behind it, so the view learns of a change
        /// only through the OnUpdateIsAvailable handler that InitVM wires to raise PropertyChanged
        /// for it.
        /// </summary>
        public bool IsUpdateAvailable => BaseApp.IsUpdateAvailable();

        public ICommand ShowHelpCommand => _showHelp ?? (_showHelp = new RelayCommand<string>(ShowHelp));
        private void ShowHelp(string param)
        {
            // With a wizard open its own help command always handles the request. The wizard panel
            // can show with no wizard (a wizard type the host does not make), so "global" there goes
            // to the help site like any other page.
            if (WizardHost.CurrentWizard != null)
            {
                // The wizard's own help command runs with a null parameter.
                WizardHost.CurrentWizard.WizardHelpCommand.Execute(null);
            }
            else
            {
                string wizardType = "Sidebar";
                if(WizardHost.CurrentWizard != null)
                    wizardType = this.WizardHost.CurrentWizard.WizardType.ToString();

                
                // Only help opened without a wizard is counted here, under the "Wizards" category
                // with the action "Help", before any page opens.
                SenderGoogleAnalytics.SendMessageEvent("Wizards", wizardType.ToString(), "Help");

                // The page depends on what fills the main area; inside the image catalog it
                // depends on the type of its current list, and a list of none of the three types
                // opens nothing.
                if (CurrentContent == ImageCatalogHost.View)
                {
                    if (ImageCatalogHost.Model.CurrentList is ISCSIListViewModel)
                    {
                        DSUtils.GoUrl("https://help-site.example/advanced/iscsi");
                    }

                    if (ImageCatalogHost.Model.CurrentList is ICListViewModel)
                    {
                        DSUtils.GoUrl("https://help-site.example/images/images/");
                    }
                    if (ImageCatalogHost.Model.CurrentList is BackupListViewModel)
                    {
                        DSUtils.GoUrl("https://help-site.example/catch/backuptasks");
                    }
                }
                else if (CurrentContent == NetDeviceListHost.View)
                {
                    DSUtils.GoUrl("https://help-site.example/catch/browsing");
                }
                else
                    DSUtils.GoUrl("https://help-site.example/");
            }
        }

        public ICommand CheckForUpdateCommand
        {
            get
            {
                if (_checkForUpdateCommand == null)
                    _checkForUpdateCommand = new RelayCommand(CheckForUpdate);

                return _checkForUpdateCommand;
            }
        }
        /// <summary>
        /// Delegates to the license object held by BaseApp; the command has no can-execute check.
        /// </summary>
        public void CheckForUpdate()
        {
            BaseApp.m_License.CheckForUpdate();
        }
        #region Buttons

        public ICommand AddNetworkDeviceCommand => _addNetworkDevice ?? (_addNetworkDevice = new RelayCommand(AddNetworkDevice, AddNetworkDeviceCanExecute));
        private void AddNetworkDevice()
        {
            // Modal dialog owned by the main window; nothing is added unless it closes with OK.
            AddNetworkDeviceDialog dialog = new AddNetworkDeviceDialog();
            dialog.Owner = DTLiteUltraBaseApp.m_MainWnd;
            dialog.ShowDialog();

            if (dialog.WindowResult == MessageBoxResult.OK)
            {
                try
                {
                    // The port is read once and used on every path below, including inside the
                    // thread delegate that captures it.
                    int port = dialog.GetPort();
                    // A device picked from the dialog list is used by its stored Ip and skips name
                    // resolution; only typed text goes through the check below.
                    NetworkDevice? selectedDevice = dialog.TryGetSelectedItem();
                    if(selectedDevice == null)
                    {
                        string ip = dialog.GetIP();
                        //Resolve domain address.
                        if (!Regex.Match(ip, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$").Success)
                        {
                            ThreadStart starter = delegate
                            {
                                try
                                {
                                    // Takes the first IPv4 entry and overwrites the captured ip;
                                    // with no IPv4 entry ip keeps the typed text and discovery
                                    // still runs with it.
                                    foreach (IPAddress address in Dns.GetHostEntry(ip).AddressList)
                                    {
                                        if (address.AddressFamily == AddressFamily.InterNetwork)
                                        {
                                            ip = address.ToString();
                                            break;
                                        }
                                    }
                                }
                                catch (SocketException ex)
                                {
                                    // Only the unknown-host error reports the device as not found
                                    // and stops; any other SocketException, or any other exception
                                    // from the lookup, is swallowed and discovery goes on with ip
                                    // unchanged.
                                    if (ex.ErrorCode == 11001) //No such host is known
                                    {
                                        NetworkDevicesHost.OnDeviceNotFound(9);
                                        return;
                                    }

                                }
                                catch (Exception) { }

                                try
                                {
                                    BaseDSServiceApp.networkDeviceManager.DiscoverDevice(ip, port);
                                }
                                catch (COMException)
                                {
                                    // From this background thread OnServiceStopped is run through
                                    // ThreadHelper.ExecuteInMainDispatcher, whereas the handler at
                                    // the end of the method calls it directly on the calling
                                    // thread.
                                    ThreadHelper.ExecuteInMainDispatcher(BaseDSServiceApp.OnServiceStopped);
                                }
                            };
                            // The COMException handler below covers only the calling thread, so
                            // the thread catches its own.
                            new Thread(starter).Start();
                        }
                        else
                        {
                            BaseDSServiceApp.networkDeviceManager.DiscoverDevice(ip, port);
                        }
                    }
                    else
                    {
                        // NetworkDevice is a nullable struct here, so its Ip is read through Value
                        // after the null check above.
                        BaseDSServiceApp.networkDeviceManager.DiscoverDevice(selectedDevice.Value.Ip, port);
                    }
                }
                catch (COMException)
                {
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
        }

        /// <summary>
        /// Adding is possible only while the service reports started; a COM failure while asking,
        /// or no service at all, counts as not started.
        /// </summary>
        private bool AddNetworkDeviceCanExecute()
        {
            try
            {
                return BaseDSServiceApp.networkDeviceManager?.ServiceStatus == EFTServiceStatus.efsStarted;
            }
            catch (COMException)
            {

            }
            return false;
        }


        public ICommand RefreshNetworkDevicesCommand => _refreshNetworkDevices ?? (_refreshNetworkDevices = new RelayCommand(RefreshNetworkDevices, RefreshNetworkDevicesCanExecute));
        private void RefreshNetworkDevices()
        {
            try
            {
                // The refresh timer is reset only after RefreshDevices returns; a COM failure
                // skips it and reports the service stopped.
                BaseDSServiceApp.networkDeviceManager.RefreshDevices();
                NetworkDevicesHost.DeviceRefreshTimerInit();
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }
        /// <summary>
        /// Same test as AddNetworkDeviceCanExecute: false while the manager is missing, while its
        /// status is anything but efsStarted, or when reading the status throws COMException.
        /// </summary>
        private bool RefreshNetworkDevicesCanExecute()
        {
            try
            {
                return BaseDSServiceApp.networkDeviceManager?.ServiceStatus == EFTServiceStatus.efsStarted;
            }
            catch (COMException)
            {

            }
            return false;
        }

        public ICommand NetworkDevicesCommand => _networkDevices ?? (_networkDevices = new RelayCommand(NetworkDevices));
        private void NetworkDevices()
        {
            // HomeHost.Model and WizardHost are the same object, because the HomeHost setter
            // assigns it, so activating through either has the same effect. The panel is shown
            // whatever ActivateWizard returns, unlike in PreferencesCatch below.
            this.HomeHost.Model.ActivateWizard(ProjectType.NetDevices);
            this.ShowWizard();
        }
        public ICommand PreferencesCatchCommand => _preferencesCatch ?? (_preferencesCatch = new RelayCommand(PreferencesCatch));
        private void PreferencesCatch()
        {
            // Same wizard type as NetworkDevices, but the panel is shown only when ActivateWizard
            // reports success.
            if (this.HomeHost.Model.ActivateWizard(ProjectType.NetDevices))
            {
                this.ShowWizard();
            }
        }

        public ICommand MainPageCatalogCommand => _mainPageCatalogCommand ?? (_mainPageCatalogCommand = new RelayCommand(MainPageCatalog));
        private void MainPageCatalog()
        {
            // The catalog commands differ only in the WizardCatalogType they pass;
            // ActivateWizardCatalog does nothing when that catalog is already the main content.
            ActivateWizardCatalog(WizardCatalogType.MainPage);
        }
        public ICommand DrivesCatalogCommand => _drivesCatalogCommand ?? (_drivesCatalogCommand = new RelayCommand(DrivesCatalog));
        private void DrivesCatalog()
        {
            ActivateWizardCatalog(WizardCatalogType.Drives);
        }
        public ICommand SettingsCatalogCommand => _settingsCatalog ?? (_settingsCatalog = new RelayCommand(SettingsCatalog));
        private void SettingsCatalog()
        {
            ActivateWizardCatalog(WizardCatalogType.Settings);
        }
        public ICommand ImageEditorCatalogCommand => _imageEditorCatalog ?? (_imageEditorCatalog = new RelayCommand(ImageEditorCatalog));
        private void ImageEditorCatalog()
        {
            ActivateWizardCatalog(WizardCatalogType.ImageEditor);
        }
        public ICommand BurnCatalogCommand => _burnCatalog ?? (_burnCatalog = new RelayCommand(BurnCatalog));
        private void BurnCatalog()
        {
            ActivateWizardCatalog(WizardCatalogType.Burn);
        }
        public ICommand VHDCatalogCommand => _vhdCatalog ?? (_vhdCatalog = new RelayCommand(VHDCatalog));
        private void VHDCatalog()
        {
            ActivateWizardCatalog(WizardCatalogType.VHD);
        }
        public ICommand USBCatalogCommand => _uSBCatalog ?? (_uSBCatalog = new RelayCommand(USBCatalog));
        private void USBCatalog()
        {
            ActivateWizardCatalog(WizardCatalogType.USB);
        }

        protected override void ShowLicense()
        {
            // The license page is set as content first, then its features are reloaded with a true
            // argument, and "License" is announced as the new page, a name OnMainGUIContentChanged
            // counts as a screen view.
            CurrentContent = LicenseViewModel;
            LicenseViewModel.RefreshFeatures(true);
            EventAggregator.FireWizardChanged("License");
        }

        public ICommand AddDriveCommand => _addDriveCommand ?? (_addDriveCommand = new RelayCommand(AddDrive, AddDriveCanExecute));
        private void AddDrive()
        {
            // The license check runs before the device-limit check, and a false result from
            // CheckAddNewDevice leaves the current page untouched.
            BaseApp.m_License.CheckLicense(TCheckType.Regular);

            if (!LicenseUtils.CheckAddNewDevice())
                return;

            WizardHost.ActivateWizard(ProjectType.DriveCreate);
            ShowWizard();
            // After the drive wizard opens, list selection in the image catalog is cleared.
            this.ImageCatalogHost.Model.DeselectListItems();
        }

        /// <summary>
        /// Disabled only while an open wizard has a progress page with an operation running; with
        /// no wizard, or with no page busy, a new drive can be started.
        /// </summary>
        private bool AddDriveCanExecute()
        {
            if (WizardHost.CurrentWizard == null)
                return true;

            foreach (var item in WizardHost.CurrentWizard.Pages)
            {
                if (item.Model is ProgressPageVM progressPage && progressPage.IsOperationInProgress)
                    return false; 
            }

            return true;
        }

        public ICommand ISCSIViewCommand => _iSCSIView ?? (_iSCSIView = new RelayCommand(ISCSIView, ISCSIViewCanExecute));
        private void ISCSIView()
        {
            // Switches straight to the iSCSI catalog object without firing a wizard-changed event,
            // unlike ShowImageCatalog.
            CurrentContent = this.ImageCatalogHost.Model.iscsiCatalog;
        }

        private bool ISCSIViewCanExecute()
        {
            return true;
        }

        public ICommand PreferencesGeneralCommand => _preferencesGeneral ?? (_preferencesGeneral = new RelayCommand(PreferencesGeneral));
        private void PreferencesGeneral()
        {
            // Each preferences command opens its own preferences wizard on the shared host and
            // shows the panel; Connection maps to PreferencesProxy and Custom Folders maps to
            // PreferencesCusFolders.
            WizardHost.ActivateWizard(ProjectType.PreferencesGeneral);
            this.ShowWizard();
        }

        public ICommand PreferencesIntegrationCommand => _preferencesIntegration ?? (_preferencesIntegration = new RelayCommand(PreferencesIntegration));
        private void PreferencesIntegration()
        {
            WizardHost.ActivateWizard(ProjectType.PreferencesIntegration);
            this.ShowWizard();
        }

        public ICommand PreferencesConnectionCommand => _preferencesConnection ?? (_preferencesConnection = new RelayCommand(PreferencesConnection));
        private void PreferencesConnection()
        {
            WizardHost.ActivateWizard(ProjectType.PreferencesProxy);
            this.ShowWizard();
        }

        public ICommand PreferencesConfirmationCommand => _preferencesConfirmation ?? (_preferencesConfirmation = new RelayCommand(PreferencesConfirmation));
        private void PreferencesConfirmation()
        {
            WizardHost.ActivateWizard(ProjectType.PreferencesConfirms);
            this.ShowWizard();
        }

        public ICommand PreferencesCustomFoldersCommand => _preferencesCustomFolders ?? (_preferencesCustomFolders = new RelayCommand(PreferencesCustomFolders));
        private void PreferencesCustomFolders()
        {
            WizardHost.ActivateWizard(ProjectType.PreferencesCusFolders);
            this.ShowWizard();
        }

        #endregion

        /// <summary>
        /// Pairs the wizard host with its view; InitVM builds it with a null view.
        /// </summary>
        public ViewModelPair<DTLiteUltraWizardHost> HomeHost
        {
            get => _homeHost;
            private set
            {
                if (_homeHost == value)
                    return;

                _homeHost = value;
                // Keeps WizardHost pointing at the same host, so code using WizardHost and code
                // using HomeHost.Model act on one set of wizards. The value must not be null,
                // since its Model is read here.
                this.WizardHost = value.Model;
                OnPropertyChanged(nameof(HomeHost));
            }
        }
        #endregion
        #region Initialization

        /// <summary>
        /// Built on first read. _instance is assigned before InitVM runs, so code inside InitVM
        /// that reads Instance gets this object instead of building a second one.
        /// </summary>
        public static DTLiteUltraMainWindowVM Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new DTLiteUltraMainWindowVM();
                    _instance.InitVM();
                }
                return _instance; 
            }
        }


        private DTLiteUltraMainWindowVM()
        {
            // The constructor only hands the user preferences manager to the message box class;
            // all hosts and event wiring are left to InitVM.
            MessageBoxWithDoNotShowFromSettings.Preferences = BaseApp.UserPreferencesManager;
        }

        private void InitVM()
        {

            // All hosts are created before any event is subscribed, so the handlers below find
            // them set when they run.
            DevicesHost = new DevicesViewModel();
            NetworkDevicesHost = new NetworkDevicesViewModel();

            ImageCatalogHost = new ViewModelPair<CatalogListViewModel>(new DT10ImagesView() , CatalogListViewModel.Instance);
            this.WizardContainerControl = new WizardContainer();

            NetDeviceListHost = new ViewModelPair<NetDevicesListViewModel>(new NetDeviceFilesView(), NetDevicesListViewModel.Instance);
            
            // The home host has no view of its own; WizardHost is set from its model through the
            // HomeHost setter.
            HomeHost = new ViewModelPair<DTLiteUltraWizardHost>(null, new DTLiteUltraWizardHost());

            // When browsing of a network device stops, the main page catalog is shown.
            EventAggregator.OnNetworkDeviceStoppedBrowsing += d => MainPageCatalogCommand.Execute(null);
            EventAggregator.OnBeforeMainContentChanged += OnBeforeMainContentChanged;
            EventAggregator.OnNetworkDevicePageChanged += ShowNetDeviceFiles;
            // Closing a network device page ends browsing through DisconnectFromNetDevice.
            EventAggregator.OnNetworkDevicePageClosed += DisconnectFromNetDevice;
            EventAggregator.OnShowWizardPanel += ShowWizardPanel;
            EventAggregator.OnHideWizardPanel += HideWizardPanel;
            EventAggregator.OnApplicationClosing += OnClosing;
            EventAggregator.OnWizardChanged += OnMainGUIContentChanged;
            // Chooses the page to return to when a wizard is left, and does nothing for a null
            // wizard or while the license page is shown. For example, a MountImage wizard on its
            // first page, a BackupTask or a RestoreDrive returns to the image catalog ("IC"), and
            // the latter two also open the backup page. A MountImage wizard past its first page
            // falls to the last branch.
            EventAggregator.OnWizardTabMoveBack += (wizard) =>
            {
                if (wizard != null)
                {
                    if (CurrentContent == LicenseViewModel)
                    {
                        return;
                    }

                    ProjectType projectType = wizard.WizardType;
                    bool atFirstWizardPage = wizard.CurrentPage == wizard.Pages[0];
                    if ((projectType == ProjectType.MountImage && atFirstWizardPage) || projectType == ProjectType.BackupTask || projectType == ProjectType.RestoreDrive)
                    {
                        EventAggregator.FireWizardChanged("IC");
                        EventAggregator.FireWizardClosed(projectType.ToString());

                        if (projectType == ProjectType.BackupTask || projectType == ProjectType.RestoreDrive)
                        {
                            CatalogListViewModel.Instance.ShowBackupPage();
                        }
                    }
                    else if (projectType == ProjectType.iSCSICreate || projectType == ProjectType.iSCSIDelete)
                    {
                        // iSCSI wizards return to the Drives catalog, and the closed event names
                        // that catalog rather than the project type.
                        EventAggregator.FireWizardChanged(WizardCatalogType.Drives.ToString());
                        EventAggregator.FireWizardClosed(WizardCatalogType.Drives.ToString());
                    }
                    else
                    {
                        // Any other wizard returns to the catalog that BaseApp maps its project
                        // type to.
                        EventAggregator.FireWizardChanged(BaseApp.GetWizardCatalogTypeFromProjectType(projectType).ToString());
                        EventAggregator.FireWizardClosed(projectType.ToString());
                    }

                }
            };

            EventAggregator.OnUpdateIsAvailable += () => OnPropertyChanged(nameof(IsUpdateAvailable));

            // Last: a service that cannot start opens its settings page through HomeHost.
            NetworkDevicesHost.Init();
        }

        /// <summary>
        /// Interprets a page name announced as a wizard change. The steps run independently, so one
        /// name can trigger several: "License", "IC" and "MainPage" are reported to Google
        /// Analytics; "IC" shows the image catalog; a name that parses case-sensitively as a
        /// WizardCatalogType activates that catalog; and a name that does not parse as a
        /// ProjectType destroys the current wizard. For example, "IC" shows the catalog and, unless
        /// "IC" is a ProjectType name, also destroys any open wizard.
        /// </summary>
        public void OnMainGUIContentChanged(string wizardType)
        {
            if (wizardType == "License" || wizardType == "IC" || wizardType == "MainPage")
            {
                SenderGoogleAnalytics.SendScreenUsage(wizardType);
            }

            if (wizardType == "IC")
            {
                CurrentContent = ImageCatalogHost.View;
            }

            if (Enum.TryParse(wizardType, false, out WizardCatalogType type))
            {
                ActivateWizardCatalog(type);
            }

            if (!Enum.TryParse(wizardType, false, out ProjectType _))
            {
                HomeHost.Model.DestroyCurrentWizard();
            }

        }

        public void ShowWizardPanel()
        {
            // Shows the wizard container; which wizard it holds is set by ActivateWizard on the
            // host.
            CurrentContent = WizardContainerControl;
        }

        public void HideWizardPanel(DTWizardBase wizard)
        {
            // Hiding a wizard is routed through the tab-move-back event, so the handler set up in
            // InitVM picks the page to return to.
            EventAggregator.FireWizardTabMoveBack(wizard);
        }

        public void OnClosing()
        {
            // Shutdown releases the network devices host, the backup catalog and every wizard the
            // host keeps; each step tolerates a missing object.
            NetworkDevicesHost?.Dispose();
            ImageCatalogHost?.Model?.backupCatalog?.Dispose();

            foreach (var item in WizardHost.Wizards)
            {
                item.Value?.Destroy();
            }
        }

        public void InitFirstPage()
        {
            // Opens the image catalog unless the home view is already the main content.
            if (CurrentContent != HomeHost.View)
            {
                ShowImageCatalog();
            }
        }

        public override void SetFirstMainPage()
        {
            // HomeHost.View is the null passed when the host was built in InitVM, so this sets the
            // main content to null.
            CurrentContent = HomeHost.View;
        }

        protected override void Refresh()
        {
            // The base refresh runs first, then the image catalog, the local devices and the
            // network devices, in that order.
            base.Refresh();
            ImageCatalogHost.Model.Refresh();
            DevicesHost.Refresh();
            NetworkDevicesHost.Refresh();
        }

        public void ShowNetDeviceFiles(NetworkDevice device)
        {
            // Without the "catch" feature the files are not shown. The user is asked instead: OK
            // starts a trial when one is allowed and the purchase otherwise, and Cancel does
            // nothing.
            if (!BaseApp.IsFeatureActivated("catch"))
            {
                var featureCatch = BaseApp.GetFeatureByGUID("catch");
                if (DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(6624), DTLocalization.GetString(8973).Replace(@"{0}", featureCatch.GetBigName()), MessageBoxButton.OKCancel, MessageBoxImage.Information, DTLocalization.GetString(9120), false) == MessageBoxResult.OK)
                {
                    if (BaseApp.FeatureCanBeTrial("catch"))
                    {
                        BaseApp.TryFeature("catch");
                    }
                    else
                    {
                        BaseApp.BuyFeature("catch");
                    }
                }
               
            }
            else
            {
                // When another device's files are on screen, that device is disconnected first,
                // while asking again for the same device keeps its session. With no wizard open,
                // that disconnect also switches to the main page, and the assignment below
                // switches back to the file list.
                if (CurrentContent.Equals(NetDeviceListHost.View) && NetDeviceListHost.Model.CurrentDeviceFilesVM != null)
                {
                    if (NetDeviceListHost.Model.CurrentDeviceFilesVM.Device.Id != device.Id)
                    {
                        DisconnectFromNetDevice(NetDeviceListHost.Model.CurrentDeviceFilesVM.Device);
                    }
                }

                CurrentContent = NetDeviceListHost.View;
                NetDevicesListViewModel.Instance.ShowDeviceFiles(device);
                // The device id is reported as the new page name, so OnMainGUIContentChanged runs
                // for it directly.
                OnMainGUIContentChanged(device.Id);

            }
        }

        public void DisconnectFromNetDevice(NetworkDevice device)
        {
            // Decided before the tab is closed: true only when this device's files are the ones
            // shown and no wizard is open.
            bool currentDevice = false;
            if (this.NetDeviceListHost.Model.CurrentDeviceFilesVM != null)
            {
                currentDevice = (NetDeviceListHost.Model.CurrentDeviceFilesVM.Device.Id == device.Id) && this.WizardHost.CurrentWizard == null;
            }

            CloseNetDeviceFilesTab(device);
            // The main page is shown only when the file list was the main content for this device;
            // browsing is finished with the service in every case.
            if (CurrentContent == NetDeviceListHost.View && currentDevice)
            {
                MainPageCatalogCommand.Execute(null);
            }
            try
            {
                BaseDSServiceApp.networkDeviceManager.FinishBrowse(device.Id);
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }
        public void CloseNetDeviceFilesTab(NetworkDevice device)
        {
            NetDevicesListViewModel.Instance.CloseDeviceFiles(device);
        }

        public void OnBeforeMainContentChanged()
        {
            // Leaving the file list for other content raises the page-closed event for the shown
            // device, which InitVM routes to DisconnectFromNetDevice, so the device does not keep
            // browsing in the background.
            if (CurrentContent == NetDeviceListHost.View && NetDevicesListViewModel.Instance.CurrentDeviceFilesVM != null)
            {
                EventAggregator.FireNetworkDevicePageClosed(NetDevicesListViewModel.Instance.CurrentDeviceFilesVM.Device);
            }
        }

        public void ActivateWizardCatalog(WizardCatalogType wizardCatalogType)
        {
            // WizardCatalogs is indexed by the enum's numeric value, so its order must follow
            // WizardCatalogType. The change event fires only when the catalog is not already
            // shown, so asking again for the current catalog is silent.
            if (CurrentContent != HomeHost.Model.WizardCatalogs[(int)wizardCatalogType])
            {
                CurrentContent = HomeHost.Model.WizardCatalogs[(int)wizardCatalogType];
                EventAggregator.FireWizardChanged(wizardCatalogType.ToString());
            }
        }

        protected override void HideWizardCmdExec()
        {
            // Hiding the wizard with this command returns to the image catalog.
            ShowImageCatalog();
        }

        public void ShowImageCatalog()
        {
            // The content is set before "IC" is announced; the handler's "IC" branch then assigns
            // the same view again.
            CurrentContent = ImageCatalogHost.View;
            EventAggregator.FireWizardChanged("IC");
        }
        #endregion
    }
}
