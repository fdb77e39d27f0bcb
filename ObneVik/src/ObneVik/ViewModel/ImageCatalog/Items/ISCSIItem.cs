/*
 * Models one node of a network storage tree in one of three roles: the root that holds servers, a
 * server (IsTreeItem) that holds discovered targets, or a target that holds logical units. Adding
 * a server runs on a worker thread. The worker resolves the name or address, rejects duplicates,
 * may probe with target discovery and ask about offline servers, then adds a child and saves the
 * server list to settings. Service calls are asynchronous and take this object as the result
 * handler. Each callback stores its result in a public field and sets a ManualResetEvent, so the
 * caller must Reset before the call and WaitOne after it. Target state comes from the service's
 * session list. Stored login and password, keyed by portal IP and target name, are shared by
 * mounting, listing units and export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ElriNex;
using DotNetCommon;
using DotNetCommon.App;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.View.SecondaryWindows;
using Microsoft.Win32;
using System.IO;
using ObneVik.View;
using ObneVik.Utils;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>
    /// Implements the three handler interfaces so the service can report mount and session results,
    /// discovery results and unit lists back to this same instance.
    /// </summary>
    public class ISCSIItem : ItemModel, IDSAsyncResultHandler, IDSAsyncDiscoverTargetsResultHandler, IDSAsyncReportLunsResultHandler
    {


        /// <summary>
        /// Shared by all instances. Remove raises it, and OnActionFinished clears it when a session
        /// removal reports back, or Remove clears it at once when no session existed.
        /// </summary>
        public static bool bServerIsRemoving = false;
        /// <summary>
        /// Shared by all instances; cleared on the UI thread at the end of a successful add-server
        /// worker.
        /// </summary>
        public static bool bServerIsAdding = false;
        /// <summary>
        /// Static, so every item reports the same column width whichever instance was last written.
        /// </summary>
        private static double _treeColumnWidth = 580;



        private string _computerName = "";
        /// <summary>
        /// On a target item this holds the discovered target name, because RefreshISCSIConnection
        /// assigns it there. IQNName then falls through to it.
        /// </summary>
        public string ComputerName
        {
            get { return _computerName; }
            // Reloads the alias on change because the alias key is built from IQNName, which may
            // be derived from this value.
            set
            {
                if (_computerName == value) return;
                _computerName = value;
                LoadAlias();
                OnPropertyChanged("ComputerName");
                OnPropertyChanged("Name");
            }
        }

        private string _iqnname = "";
        public string IQNName
        {
            get
            {
                if (IsRoot) return base.Name;
                string name;
                if (!string.IsNullOrEmpty(_iqnname)) name = _iqnname;
                else if (!string.IsNullOrEmpty(ComputerName) && !string.IsNullOrEmpty(IP) && ComputerName != IP) name = ComputerName + " (" + IP + ")";
                else if (string.IsNullOrEmpty(ComputerName)) name = IP;
                else name = ComputerName;
                if (Port != 0) name = name + ": " + Port;
                return name;
            }
            set
            {
                if (_iqnname == value) return;
                _iqnname = value;
                LoadAlias();
                OnPropertyChanged("IQNName");
            }
        }

        private string _alias = "";
        public string Alias
        {
            get { return _alias; }
            set
            {
                if (_alias == value) return;
                _alias = value;
                OnPropertyChanged("Alias");
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// A non-empty alias always replaces the derived IQNName in the display.
        /// </summary>
        public override string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(Alias)) return Alias;
                return IQNName;
            }
        }

        private string _ipAddress = "";
        public string IP
        {
            get { return _ipAddress; }
            set
            {
                if (value == _ipAddress) return;
                _ipAddress = value;
                LoadAlias();
                OnPropertyChanged("IP");
                OnPropertyChanged("Name");
            }
        }

        private readonly Localizable _stateLocalizable;
        public Localizable StateLocalizable
        {
            get { return _stateLocalizable; }
        }

        private string _state;
        /// <summary>
        /// While the Localizable carries a positive TranslationId its translated text is returned.
        /// Assigning a raw string resets the id to 0 so the raw text shows. The root's duplicate
        /// cleanup compares this value with a translated string, which works because the getter
        /// returns the translated text.
        /// </summary>
        public string State
        {
            get
            {
                if (_stateLocalizable.TranslationId > 0) return _stateLocalizable.ToString();
                return _state;
            }
            set
            {
                if (value == _state) return;
                _state = value;
                _stateLocalizable.TranslationId = 0;
                OnPropertyChanged("State");
                OnPropertyChanged("Icon");
            }
        }

        private ImageSource _icon;  
        public ImageSource Icon
        {
            // Recomputed on every read from the item's role and targetState, so a value given to
            // the setter is replaced on the next read. Servers show online or offline images;
            // targets show connected or disconnected ones.
            get
            {
                if(IsRoot)
                {
                   _icon = Application.Current.TryFindResource("iSCSINetwork") as ImageSource;
                }
                else if(IsTreeItem)
                {
                    if (targetState == TargetState.Online)
                        _icon = Application.Current.TryFindResource("ServerOnline") as ImageSource;
                    else
                        _icon = Application.Current.TryFindResource("ServerOffline") as ImageSource;
                }
                else
                {
                    if (targetState == TargetState.Connected)
                        _icon = Application.Current.TryFindResource("iSCSITargetConnected") as ImageSource;
                    else
                        _icon = Application.Current.TryFindResource("iSCSITargetDisconnected") as ImageSource;
                }
                return _icon;
            }
            set
            {
                if (_icon == value) return;
                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        private TargetState _targetState;
        public TargetState targetState
        {
            get
            {
                return _targetState;
            }
            // Icon and StateColor are derived from this value, so both are re-announced with it.
            set
            {
                if (_targetState == value) return;
                _targetState = value;
                OnPropertyChanged("targetState");
                OnPropertyChanged("Icon");
                OnPropertyChanged("StateColor");
            }
        }

        public SolidColorBrush StateColor
        {
            get
            {
                // Green only for Connected or Online. Offline, Connecting and Disconnected all get
                // red.
                if (targetState == TargetState.Connected || targetState == TargetState.Online) return Application.Current.TryFindResource("AllowedGreenBrush") as SolidColorBrush;
                return Application.Current.TryFindResource("BlockedRedBrush") as SolidColorBrush;
            }
        }

        private ObservableCollection<LUNItem> _LUNsCollection;
        public ObservableCollection<LUNItem> LUNsCollection
        {
            // Reading a missing or empty list starts GetLUNs with saved credentials. That call
            // returns at once, so this getter can return null or an empty list that fills later
            // through the dispatcher.
            get
            {
                if (_LUNsCollection == null || _LUNsCollection.Count == 0) GetLUNs();
                return _LUNsCollection;
            }
        }

        private LUNItem _selectedLUNItem;
        public LUNItem SelectedLUNItem
        {
            get
            {
                return _selectedLUNItem;
            }
            set
            {
                if (_selectedLUNItem == value)
                    return;
                _selectedLUNItem = value;
                OnPropertyChanged("SelectedLUNItem");
            }
        }

        /// <summary>
        /// Public so AddServer's initializer can set it directly and skip the setter, which would
        /// start a refresh.
        /// </summary>
        public uint _port;
        public uint Port
        {
            get { return _port; }
            set
            {
                if (_port == value) return;
                _port = value;
                // A new port means another endpoint, so targets are rediscovered on a background
                // thread.
                Refresh();
                OnPropertyChanged("Port");
                OnPropertyChanged("Name");
            }
        }

        public double TreeColumnWidth
        {
            get { return _treeColumnWidth; }
            // Only tree items accept a new width. They then pass it to each child ISCSIItem so
            // each child raises its own change notification for the shared static value.
            set
            {
                if (IsTreeItem)
                {
                    if (_treeColumnWidth != value)
                        _treeColumnWidth = value;
                        foreach (ItemModel item in ListChildren)
                        {
                            if (item is ISCSIItem)
                                (item as ISCSIItem).TreeColumnWidth = value;
                        }
                }
                OnPropertyChanged("TreeColumnWidth");
            }
        }

        /// <summary>
        /// Set by GetAuthentication to whether stored credentials exist, and presumably changed
        /// through the dialogs bound to this item. It is read after a dialog closes to decide
        /// whether to store its credentials.
        /// </summary>
        public bool SaveCredentials { get; set; }

        /// <summary>
        /// Raw result of the last unit report, set in OnReportLunsFinished. ReportingLunsFinished
        /// turns it into the bound IsAuthorizationNeeded flag.
        /// </summary>
        private bool authorizationNeeded;
        private bool _isAuthorizationNeeded;
        public bool IsAuthorizationNeeded
        {
            get
            {
                return _isAuthorizationNeeded;
            }
            set
            {
                if (_isAuthorizationNeeded == value) return;
                _isAuthorizationNeeded = value;
                OnPropertyChanged("IsAuthorizationNeeded");
            }
        }

        private bool _isRefreshing;
        public override bool IsRefreshing
        {
            // Also true while this item runs a root or server refresh, so a bound busy indicator
            // stays on for the whole refresh. The setter only changes the item's own flag.
            get
            {
                return _isRefreshing || bIsRefreshingRoot || bIsRefreshingServer;
            }
            set
            {
                if (_isRefreshing == value) return;
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }


        public UInt32 _CntAttemptsToConnect = 0;
        public UInt32 CntAttemptsToConnect
        {
            get
            {
                return _CntAttemptsToConnect;
            }
            set
            {
                if (_CntAttemptsToConnect == value)
                    return;
                _CntAttemptsToConnect = value;
            }
        }

        public void ResetCntAttemptsToConnect()
        {
            CntAttemptsToConnect = 0;
        }

        /// <summary>
        /// Each call counts one attempt when the configured maximum is above zero. Reaching the
        /// maximum resets the count and disconnects the target. Example: with a maximum of 3, the
        /// third call disconnects. A maximum of 0 turns counting off.
        /// </summary>
        public void CheckCntAttemptsToConnect()
        {
            uint maxCntAttemptsToConnect = TargetsSettingsDialog.GetCntAttemptsToConnect();
            if (maxCntAttemptsToConnect > 0)
            {
                CntAttemptsToConnect = CntAttemptsToConnect + 1;
                if (CntAttemptsToConnect >= maxCntAttemptsToConnect)
                {
                    ResetCntAttemptsToConnect();
                    Disconnect();
                }
            }
        }

        public ISCSIItem()
        {
            // The unit list starts null so the first read of LUNsCollection triggers a report.
            _LUNsCollection = null;
            IsRoot = false;
            // Lets application shutdown abort this item's add and refresh worker threads.
            EventAggregator.OnApplicationClosing += OnClosing;


            // The events start unsignaled, so a WaitOne blocks until the matching service callback
            // calls Set.
            eDiscoverFinished = new ManualResetEvent(false);
            eReportLunsFinished = new ManualResetEvent(false);
            eServerAddingFinished = new ManualResetEvent(false);
            IsAuthorizationNeeded = false;
            _stateLocalizable = new Localizable();
            // Forwards a language or id change in the Localizable as changes of State and
            // StateLocalizable, so bound text updates.
            _stateLocalizable.PropertyChanged += (sender, args) =>
                {
                    OnPropertyChanged("State");
                    OnPropertyChanged("StateLocalizable");
                };
            // Icon and StateColor look up theme resources on each read, so a theme change only
            // needs to re-announce them.
            ThemeManager.Instance.OnThemeChanged += () =>
                        {
                            OnPropertyChanged("Icon");
                            OnPropertyChanged("StateColor");
                        };
            _stateLocalizable.TranslationId = 0;
        }

        /// <summary>
        /// bGettingLuns keeps GetLUNs from starting a second report while one runs. bCancelled
        /// records a cancelled add-server. _firstTry keeps the first failed attempt quiet so a
        /// credential retry can follow.
        /// </summary>
        bool bGettingLuns = false;
        bool bCancelled = false;   
        bool _firstTry = true;

        /// <summary>
        /// Each event pairs a service callback with the worker thread that waits for it.
        /// </summary>
        public ManualResetEvent eDiscoverFinished;
        public ManualResetEvent eReportLunsFinished;
        public ManualResetEvent eServerAddingFinished;
        /// <summary>
        /// Closes the wait dialog, then on the UI thread chooses an outcome from
        /// authorizationNeeded and whether any units arrived. Auth is needed with no units: flag it
        /// and keep refreshing, with a message only after the first try. No auth is needed and no
        /// units: show an error. Units arrived: stop refreshing. _firstTry is used up here, so
        /// later failures are reported.
        /// </summary>
        private void ReportingLunsFinished()
        {
            WaitDialog.TryCloseWaitDialog();
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                bool bFirstTry = _firstTry;
                _firstTry = false;
                if (authorizationNeeded && (_LUNsCollection == null || _LUNsCollection.Count == 0))
                {
                    IsAuthorizationNeeded = true;
                    IsRefreshing = true;
                    if (!bFirstTry)
                    {
                        string message;
                        message = DTLocalization.GetString(4743, true);
                        message += "\n" + DTLocalization.GetString(4603, true);
                        DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd, message, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else if (!authorizationNeeded && (_LUNsCollection == null || _LUNsCollection.Count == 0))
                {
                    string message;
                    message = DTLocalization.GetString(4746);
                    DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd, message, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    IsRefreshing = false;
                    if (!authorizationNeeded)
                        IsAuthorizationNeeded = false;
                }
            }, true);
            bGettingLuns = false;
        }

        /// <summary>
        /// Static, so all instances share it. ViewLuns joins whichever report thread was started
        /// last.
        /// </summary>
        private static Thread viewLunsThread = null;

        /// <summary>
        /// Wait-dialog cancel handler. It stops the running report and clears the busy flag so a
        /// later GetLUNs can start.
        /// </summary>
        private void buttonCancel_ClickForLunsProperties()
        {
            if (viewLunsThread != null && viewLunsThread.ThreadState != ThreadState.Unstarted)
            {
                viewLunsThread.Abort();
                bGettingLuns = false;
            }
        }

        /// <summary>
        /// Runs the report on a new thread. The UI thread shows the wait dialog and empties the
        /// list. The target name and the parent's portal and port form the request, the worker
        /// blocks until OnReportLunsFinished, and each unit is added through the dispatcher. Every
        /// path ends in ReportingLunsFinished. A call made while a report is running does nothing.
        /// </summary>
        public void GetLUNs(string login = "", string password = "", bool SetAuth = false, bool firstTry = true)
        {

            if (!bGettingLuns)
            {
                _firstTry = firstTry;
                bGettingLuns = true;
                viewLunsThread = new Thread(() =>
                {
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        WaitDialog.ShowDialogStatic(DTLocalization.GetString(5238), DTLocalization.GetString(5005), buttonCancel_ClickForLunsProperties);
                        // Created on first use and cleared afterwards, so the list holds only this
                        // report's units.
                        if (_LUNsCollection == null)
                            _LUNsCollection = new ObservableCollection<LUNItem>();
                        else
                            _LUNsCollection.Clear();
                    }, true);
                    TiSCSIConnectionParams p = new TiSCSIConnectionParams();
                    if (Parent != null)
                    {
                        p.bsPortal = (Parent as ISCSIItem).IP;
                        p.nPort = (Parent as ISCSIItem).Port;
                    }
                    p.bsTargetName = IQNName;
                    // Empty login and password without SetAuth mean "use stored credentials".
                    // ViewLuns passes what the user typed instead.
                    if (login == "" && password == "" && !SetAuth)
                    {
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            GetAuthentication(out login, out password);
                        }, true);
                    }
                    p.bsChapTargetLogin = login;
                    p.bsChapTargetPassword = password;

                    try
                    {
                        IDSiSCSITargetLuns Luns = null;
                        // Reset before the request so a Set left over from an earlier report does
                        // not release the wait early.
                        eReportLunsFinished.Reset();
                        BaseDSServiceApp.dsBusService.ReportLuns(p, this);
                        eReportLunsFinished.WaitOne();
                        Luns = TargetLuns;
                        // Null means the callback saw a nonzero error code. ReportingLunsFinished
                        // picks the message from authorizationNeeded.
                        if (Luns == null)
                        {
                            ReportingLunsFinished();
                            return;
                        }
                        int Count = Luns.GetCount();
                        for (int i = 0; i < Count; i++)
                        {
                            string sLunName = "";
                            EDeviceType eDevType;
                            string sVendor = "";
                            string sModel = "";
                            string sRevision = "";
                            Luns.GetItem(i, out sLunName, out eDevType, out sVendor, out sModel, out sRevision);

                            lock (_LUNsCollection)
                            {
                                LUNItem lunItem = new LUNItem();
                                lunItem.IQNName = sLunName;
                                // Drops the first two characters of the enum member name for the
                                // short type column. The State text keeps the full name.
                                lunItem.Type = eDevType.ToString().Substring(2);
                                lunItem.Model = sModel;
                                lunItem.Vendor = sVendor;
                                lunItem.Revision = sRevision;
                                lunItem.State = eDevType.ToString() + " " + sVendor + " / " + sModel + " / " + sRevision;
                                // The collection is bound to the UI, so items are added on the
                                // dispatcher thread.
                                ThreadHelper.ExecuteInMainDispatcher(() => _LUNsCollection.Add(lunItem), true);
                            }
                        }

                        ThreadHelper.ExecuteInMainDispatcher(() => OnPropertyChanged("LUNsCollection"), true);
                        ReportingLunsFinished();
                    }
                    catch (COMException)
                    {
                        ReportingLunsFinished();
                    }
                });
                viewLunsThread.Start();
            }
        }





        Thread refreshTargets;
        /// <summary>
        /// Aborts the add-server and refresh workers on shutdown, because they may be blocked
        /// waiting for service callbacks.
        /// </summary>
        private void OnClosing()
        {
            if (addServerThread != null) addServerThread.Abort();
            if (refreshTargets != null) refreshTargets.Abort();
        }

        public void SaveServersToReg(ISCSIItem parent)
        {
            string servers = "";
            foreach (var ch in parent.Children)
            {
                var server = ch as ISCSIItem;
                if (server != null)
                {
                    string serverName = string.IsNullOrEmpty(server.ComputerName) || (server.ComputerName.Contains(".") && !string.IsNullOrEmpty(server.IP)) ? server.IP : server.ComputerName;
                    servers = servers + "[" + serverName + "@" + server.Port.ToString() + "]";
                }
            }
            BaseApp.settings.SetString("ISCSIServer", "ISCSIConfig", servers);
        }

        /// <summary>
        /// Sets bCancelled before aborting, so UI callbacks already queued by the worker see the
        /// cancel and skip their messages.
        /// </summary>
        private void buttonCancel_ClickForAddServer()
        {
            bCancelled = true;
            addServerThread.Abort();
        }

        /// <summary>
        /// Any lookup failure, such as an unknown host, gives an empty string instead of an
        /// exception.
        /// </summary>
        public static string GetIPAddress(string host_name)
        {
            try
            {
                return GetIPAddress(Dns.GetHostEntry(host_name));
            }
            catch (Exception)
            { }
            return "";
        }

        /// <summary>
        /// Returns the first IPv4 address. With none, Array.Find yields null, ToString throws, and
        /// the catch returns "".
        /// </summary>
        public static string GetIPAddress(IPHostEntry hostInfo)
        {
            try
            {
                return Array.Find(hostInfo.AddressList,
                    a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
            catch (Exception)
            { }
            return "";
        }

        private bool ChildrenListContainsServer(string computerName, string ip, uint port)
        {
            foreach (ItemModel item in Children)
            {
                var iscsi = item as ISCSIItem;

                if (iscsi != null)
                {
                    if (!string.IsNullOrEmpty(computerName) && !string.IsNullOrEmpty(iscsi.ComputerName) && iscsi.ComputerName.ToLower() == computerName.ToLower() && iscsi.Port == port)
                        return true;

                    if (string.IsNullOrEmpty(iscsi.ComputerName) || computerName == ip)
                    {
                        if (iscsi.IP == ip && iscsi.Port == port)
                            return true;
                    }
                }
            }
            return false;
        }

        private Thread addServerThread;
        /// <summary>
        /// Shows the wait dialog, then resolves and validates on a worker. A name gets a forward
        /// lookup, an address gets a reverse lookup. Duplicates are checked before and after
        /// resolution. An unresolvable host is probed by discovery, and the user may keep it as
        /// offline. Success adds the child, saves the list, sorts and signals
        /// eServerAddingFinished.
        /// </summary>
        public void AddServer(string server, uint port, bool bShowWait = true)
        {
            // Reset first so anything waiting on eServerAddingFinished blocks until this add
            // completes.
            eServerAddingFinished.Reset();
            if (bShowWait)
                WaitDialog.ShowDialogStatic(DTLocalization.GetString(4701), DTLocalization.GetString(5005), buttonCancel_ClickForAddServer);
            bCancelled = false;
            addServerThread = new Thread(() =>
            {
              // Every early return below ends the add too: the monitor thread waits on this event.
              try
              {
                string serverComputerName = "";
                string serverIP = "";
                IPAddress serverHost;
                IPHostEntry hostInfo = null;

                // A null validator result is taken as a valid computer name.
                if (Validators.ValidateComputerName(server) == null) //Computer name
                {
                    try
                    {
                        // A failed lookup does not reject the server. The catch checks for a
                        // duplicate under the typed name, then probes it directly.
                        hostInfo = Dns.GetHostEntry(server);
                    }
                    catch (Exception)
                    {
                        bool bAddToList = true;
                        if (ChildrenListContainsServer(server, "", port))
                        {
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                if (bShowWait)
                                {
                                    WaitDialog.TryCloseWaitDialog();
                                    DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd, DTLocalization.GetString(525), MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }, true);
                            return;
                        }

                        // Blocks this worker until discovery reports back. With no targets, the
                        // user is asked on the UI thread whether to add the server anyway, and the
                        // wait dialog is hidden during the prompt and shown again after.
                        if (!TargetsExist(server, port))
                        {
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                if (bShowWait)
                                {
                                    WaitDialog.TryCloseWaitDialog();
                                    if (bCancelled)
                                    {
                                        bAddToList = false;
                                        return;
                                    }
                                    if (ISCIOfflineServerAdd.Show(server) == MessageBoxResult.No)
                                        bAddToList = false;
                                    WaitDialog.ShowDialogStatic(DTLocalization.GetString(4701), DTLocalization.GetString(5005), buttonCancel_ClickForAddServer);
                                }
                            }, true);
                        }

                        if (!bAddToList)
                        {
                            if (bShowWait)
                                WaitDialog.TryCloseWaitDialog();
                            return;
                        }
                    }

                    // A resolved host gives its canonical name and first IPv4 address. An
                    // unresolved one keeps the typed name and no IP.
                    if (hostInfo != null)
                    {
                        serverComputerName = hostInfo.HostName;
                        serverIP = GetIPAddress(serverComputerName);
                    }
                    else
                    {
                        serverComputerName = server;
                        serverIP = "";
                    }

                    // Checked again with resolved values, because an alias or address of an
                    // existing entry only matches after resolution.
                    if (ChildrenListContainsServer(serverComputerName, serverIP, port))
                    {
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            if (bShowWait)
                            {
                                WaitDialog.TryCloseWaitDialog();
                                if (!bCancelled)
                                    DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd, DTLocalization.GetString(525), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }, true);
                        return;
                    }
                }
                else if (Validators.ValidateIP(server) != null)
                {
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        if (bShowWait)
                        {
                            WaitDialog.TryCloseWaitDialog();
                            if (!bCancelled)
                                DTMessageBox.Show(DTLocalization.GetString(4747));
                        }
                    }, true);
                    return;
                }
                else if (IPAddress.TryParse(server, out serverHost)) //IP
                {
                    try
                    {
                        hostInfo = Dns.GetHostEntry(serverHost);
                    }
                    catch (Exception)
                    {
                        bool bAddToList = true;
                        if (ChildrenListContainsServer("", server, port))
                        {
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                if (bShowWait)
                                {
                                    WaitDialog.TryCloseWaitDialog();
                                    if (!bCancelled)
                                        DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd, DTLocalization.GetString(525), MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }, true);
                            return;
                        }


                        if (!TargetsExist(server, port))
                        {
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                if (bShowWait)
                                {
                                    WaitDialog.TryCloseWaitDialog();
                                    if (bCancelled)
                                    {
                                        bAddToList = false;
                                        return;
                                    }
                                    if (ISCIOfflineServerAdd.Show(server) == MessageBoxResult.No)
                                        bAddToList = false;
                                    WaitDialog.ShowDialogStatic(DTLocalization.GetString(4701), DTLocalization.GetString(5005), buttonCancel_ClickForAddServer);
                                }
                            }, true); 
                        }
                        if (!bAddToList && bShowWait)
                        {
                            WaitDialog.TryCloseWaitDialog();
                            return;
                        }
                    }
                    // A failed reverse lookup leaves the name null, so IQNName shows just the
                    // address.
                    if (hostInfo != null)
                        serverComputerName = hostInfo.HostName;
                    else
                        serverComputerName = null;

                    serverIP = server;
                    if (ChildrenListContainsServer(serverComputerName, serverIP, port))
                    {
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            if (bShowWait)
                            {
                                WaitDialog.TryCloseWaitDialog();
                                if (!bCancelled)
                                    DTMessageBox.Show(DTLiteUltraBaseApp.m_MainWnd, DTLocalization.GetString(525), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }, true);
                        return;
                    }
                }
                // A cancel during the UI prompt ends the add before any item is created.
                if (bCancelled)
                    return;
                // The initializer assigns in order and Parent comes last, so the ComputerName and
                // IP setters run LoadAlias with no parent and read nothing yet. Setting _port
                // skips the Port setter's refresh.
                var serverItem = new ISCSIItem
                {
                    ComputerName = serverComputerName,
                    IP = serverIP,
                    _port = port,
                    IsTreeItem = true,
                    itemType = ItemType.ISCSI,
                    Parent = this
                };
                // Discovery runs synchronously on this worker, so the new server appears with its
                // online or offline state and targets already filled.
                serverItem.RefreshISCSIConnection();
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    Children.Add(serverItem);
                    ListChildren.Add(serverItem);

                }, true);

                if (bShowWait)
                    WaitDialog.TryCloseWaitDialog();

                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    SaveServersToReg(this);
                    Sort(true);
                    eServerAddingFinished.Set();
                    bServerIsAdding = false;
                });
                SenderGoogleAnalytics.SendMessageEvent("iSCSI", "AddServer");
              }
              finally
              {
                if (!eServerAddingFinished.WaitOne(0))
                {
                    bServerIsAdding = false;
                    eServerAddingFinished.Set();
                }
              }
            });
            addServerThread.Start();
        }

        /// <summary>
        /// Starts discovery through the dispatcher and blocks the calling thread until
        /// OnDiscoverTargetsFinished signals. It returns true only when the callback stored a
        /// non-null target list. It is called from the add-server worker.
        /// </summary>
        public bool TargetsExist(string server, UInt32 port)
        {
            eDiscoverFinished.Reset();
            try
            {
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    try
                    {
                        BaseDSServiceApp.dsBusService.DiscoverTargets(server, (int)port, this);
                    }
                    catch (COMException)
                    {
                        // No callback comes after a failed call: the wait below ends with no targets.
                        ISCSITargets = null;
                        eDiscoverFinished.Set();
                        BaseDSServiceApp.OnServiceStopped();
                    }
                });
            }
            catch (Exception)
            {
                return false;
            }
            eDiscoverFinished.WaitOne();
            if (ISCSITargets == null)
                return false;
            return true;
        }

        /// <summary>
        /// True when any session uses this server's IP as its portal. An offline server uses this
        /// to keep its target list while a session still exists.
        /// </summary>
        public bool SessionIsAlive()
        {
            try
            {
                int Count = BaseDSServiceApp.dsBusService?.GetSessionsCount() ?? 0;
                for (int i = 0; i < Count; i++)
                {
                    TiSCSISessionInfo si = BaseDSServiceApp.dsBusService.GetSessionInfo(i);
                    if (IP == si.bsPortal)
                        return true;
                }
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
            return false;
        }

        /// <summary>
        /// Matches a session by target name and the parent's IP. bConnected equal to 1 means
        /// Connected and any other value means Connecting. No match, or any service error, gives
        /// Disconnected. The item must already have its Parent.
        /// </summary>
        public static TargetState GetTargetState(ISCSIItem targetitem)
        {
            try
            {
                int Count = BaseDSServiceApp.dsBusService.GetSessionsCount();
                for (int i = 0; i < Count; i++)
                {
                    TiSCSISessionInfo si = BaseDSServiceApp.dsBusService.GetSessionInfo(i);
                    if (si.bsTargetName == targetitem.IQNName && (targetitem.Parent as ISCSIItem).IP == si.bsPortal)
                    {
                        if (si.bConnected == 1)
                            return TargetState.Connected;
                        return TargetState.Connecting;
                    }
                }
            }
            catch (Exception)
            { }
            return TargetState.Disconnected;
        }

        /// <summary>
        /// Tracks the retry order after a failure with error code 1326. First try: stored
        /// credentials. Retry: empty credentials, with no dialog. Next retry: the authentication
        /// dialog.
        /// </summary>
        private bool needAuthenticationWithEmptyPassword;
        /// <summary>
        /// Trace with stored "u"/"p": call 1 mounts with u/p and sets the flag. After error 1326,
        /// OnActionFinished calls MountTarget(false, true); the flag is set, so it is cleared and
        /// the call mounts with empty credentials. After another 1326 the flag is false, so the
        /// dialog opens. With nothing stored, the first retry opens the dialog.
        /// </summary>
        public void MountTarget(bool firstTry = true, bool bAuthentication = false)
        {
            _firstTry = firstTry;
            WaitDialog.ShowDialogStatic();
            string login = ""; ;
            string password = ""; ;
            GetAuthentication(out login, out password);

            if (bAuthentication && needAuthenticationWithEmptyPassword)
            {
                needAuthenticationWithEmptyPassword = false;
                bAuthentication = false;
                login = "";
                password = ""; 
            }
            else
                needAuthenticationWithEmptyPassword = (!bAuthentication && (login != "" || password != ""));

            if (bAuthentication)
            {
                WaitDialog.TryCloseWaitDialog();
                var _authDialog = new AuthenticationDialog(login, password, true);
                _authDialog.Owner = DTLiteUltraBaseApp.m_MainWnd;
                _authDialog.Loaded += (a, b) =>
                {
                    _authDialog.DataContext = this;
                };
                _authDialog.ShowDialog();
                
                // Cancel returns without mounting. The wait dialog was already closed for the
                // prompt.
                if (_authDialog.WindowResult == MessageBoxResult.OK)
                {
                    if (SaveCredentials)
                        SaveAuthentication(_authDialog.Login, _authDialog.Password);
                    login = _authDialog.Login;
                    password = _authDialog.Password;
                }
                else
                {
                    return;
                }

                WaitDialog.ShowDialogStatic();
            }
            TiSCSIConnectionParams p = new TiSCSIConnectionParams();
            p.bsPortal = (Parent as ISCSIItem).IP;
            p.nPort = (Parent as ISCSIItem).Port;
            p.bsTargetName = IQNName;
            p.bsChapTargetLogin = login;
            p.bsChapTargetPassword = password;
            int count = 0;
            if (_LUNsCollection != null)
                count = _LUNsCollection.Count;
            // With zero or one unit known, an empty unit string is passed. Otherwise the IQNName
            // of each checked unit is joined with commas, for example "a,b". The result arrives in
            // OnActionFinished.
            if (count == 1 || count == 0)
            {
                try
                {
                    BaseDSServiceApp.dsBusService.DeviceManager.MountTarget(p, "", this);
                }
                catch (COMException)
                {
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
            else
            {
                string sLunNamesUsed = "";
                List<LUNItem> checkedLUNItems = _LUNsCollection.Where(item => item.IsChecked).ToList();
                for (int i = 0; i < checkedLUNItems.Count; i++)
                {
                    sLunNamesUsed += checkedLUNItems[i].IQNName;
                    if (i < checkedLUNItems.Count - 1)
                        sLunNamesUsed += ",";
                }
                try
                {
                    BaseDSServiceApp.dsBusService.DeviceManager.MountTarget(p, sLunNamesUsed, this);
                }
                catch (COMException)
                {
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
        }

        /// <summary>
        /// Asks the service to remove every session with this target's name on the parent's portal.
        /// Results arrive in OnActionFinished, and errors while listing sessions are ignored.
        /// </summary>
        public void Disconnect()
        {
            ISCSIItem thisObj = this;
            try
            {
                int Count = BaseDSServiceApp.dsBusService.GetSessionsCount();
                for (int i = 0; i < Count; i++)
                {
                    TiSCSISessionInfo si = BaseDSServiceApp.dsBusService.GetSessionInfo(i);
                    if (si.bsPortal == (Parent as ISCSIItem).IP && si.bsTargetName == thisObj.IQNName)
                    {
                        try
                        {
                            BaseDSServiceApp.dsBusService.RemoveSession(si.bsSessionId, 1, this);
                        }
                        catch (COMException)
                        {
                            BaseDSServiceApp.OnServiceStopped();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// The alias is stored globally under "Alias:" plus IQNName. Items without a parent, such
        /// as the root or an item still in its initializer, read nothing.
        /// </summary>
        private void LoadAlias()
        {
            if (Parent != null)
            {
                ThreadHelper.ExecuteInMainDispatcher(() => Alias = BaseApp.settings.GetStringGlobal("Alias:" + IQNName, "Ini", ""), true);
            }
        }

        /// <summary>
        /// Called when the units dialog is confirmed, so a renamed target keeps its alias.
        /// </summary>
        private void SaveAlias()
        {
            ThreadHelper.ExecuteInMainDispatcher(() => BaseApp.settings.SetStringGlobal("Alias:" + IQNName, "Ini", Alias), true);
        }

        /// <summary>
        /// Empty login and password delete the stored entry straight from the user registry subkey.
        /// When the subkey is missing, OpenSubKey returns null and the exception is caught.
        /// Anything else is stored encrypted as "Login=&lt;login&gt;Passw=&lt;password&gt;" under
        /// "&lt;portal IP&gt;@&lt;IQNName&gt;".
        /// </summary>
        private void SaveAuthentication(string login, string password)
        {
            if (login == "" && password == "")
            { 
                string keyName = RegistryHelper.ProgramKey + @"\";
                RegistryKey iSCSIConfig = Registry.CurrentUser.OpenSubKey(keyName + "ISCSIConfig", true);
                try
                {
                    iSCSIConfig.DeleteValue((Parent as ISCSIItem).IP + "@" + IQNName);
                }
                catch (Exception)
                {
                    if (iSCSIConfig != null)
                        iSCSIConfig.Close();
                    return;
                }

                if (iSCSIConfig != null)
                    iSCSIConfig.Close();
                return;
            }
            BaseApp.settings.SetEncryptedString((Parent as ISCSIItem).IP + "@" + IQNName, "ISCSIConfig", "Login=" + login + "Passw=" + password, Encoding.Unicode.GetString(Settings.CRYPT_KEY));
        }

        /// <summary>
        /// Also sets SaveCredentials from whether anything is stored, so the dialogs start with the
        /// right checkbox state. Example: "Login=bobPassw=pw" has length 17. The password starts
        /// after "Passw=" at 9+6=15, giving "pw". The login starts at 6 with length 17-12-2=3,
        /// giving "bob", where 12 is the two six-character tags.
        /// </summary>
        private void GetAuthentication(out string login, out string password)
        {
            login = "";
            password = "";
            string auth = BaseApp.settings.GetDecryptedString((Parent as ISCSIItem).IP + "@" + IQNName, "ISCSIConfig", "", Encoding.Unicode.GetString(Settings.CRYPT_KEY));
            if (auth == "")
            {
                SaveCredentials = false;
                return;
            }
            SaveCredentials = true;
            password = auth.Substring(auth.LastIndexOf("Passw=") + 6);
            login = auth.Substring(auth.LastIndexOf("Login=") + 6, auth.Length - 12 - password.Length);
        }

        /// <summary>
        /// Loops on a worker thread. It snapshots unit names and check marks, starts GetLUNs and
        /// joins it, then shows the units dialog on the UI thread when units exist or auth is
        /// needed. Confirming saves credentials and alias and loops again while the list is still
        /// empty. Cancelling restores the snapshot's check marks, or checks every unit when there
        /// was no snapshot.
        /// </summary>
        public void ViewLuns()
        {
            var detailsThread = new Thread(() =>
                {
                    bool needShowingTargetPropertiesAgain = true;
                    string login = "";
                    string password = "";
                    bool bFirstTry = true;
                    while (needShowingTargetPropertiesAgain)
                    {
                        needShowingTargetPropertiesAgain = false;
                        // Copies hold only name and check mark, enough to restore selections if
                        // the dialog is cancelled.
                        ObservableCollection<LUNItem> _oldItems = new ObservableCollection<LUNItem>();
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            if (_LUNsCollection != null)
                            {
                                foreach (LUNItem oldItem in _LUNsCollection)
                                {
                                    LUNItem newItem = new LUNItem();
                                    newItem.IQNName = oldItem.IQNName;
                                    newItem.IsChecked = oldItem.IsChecked;
                                    _oldItems.Add(newItem);
                                }
                            }
                            IsRefreshing = false;
                            GetLUNs(login, password, false, bFirstTry);
                            bFirstTry = false;
                        }, true);
                        // Waits for the report thread GetLUNs just started, or for one already
                        // running when GetLUNs did nothing.
                        if (viewLunsThread != null && viewLunsThread.ThreadState != ThreadState.Unstarted)
                            viewLunsThread.Join();

                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            // Cancelling the wait dialog skips the units dialog and ends the loop.
                            if (!WaitDialog.CancelationPending)
                            {
                                if (_LUNsCollection != null && _LUNsCollection.Count > 0 || IsAuthorizationNeeded)
                                {
                                    // Stored credentials fill the dialog only until the user has
                                    // typed some.
                                    if (login == "" && password == "")
                                        GetAuthentication(out login, out password);
                                    var _LUNsDialog = new LUNsDialog(login, password);
                                    _LUNsDialog.Owner = DTLiteUltraBaseApp.m_MainWnd;
                                    _LUNsDialog.Loaded += (a, b) =>
                                    {
                                        _LUNsDialog.DataContext = this;
                                    };
                                    _LUNsDialog.ShowDialog();
                                    if (_LUNsDialog.WindowResult == MessageBoxResult.OK)
                                    {
                                        if (SaveCredentials)
                                            SaveAuthentication(_LUNsDialog.Login, _LUNsDialog.Password);
                                        SaveAlias();
                                        login = _LUNsDialog.Login;
                                        password = _LUNsDialog.Password;
                                        if (_LUNsCollection == null || _LUNsCollection.Count <= 0)
                                            needShowingTargetPropertiesAgain = true;
                                    }
                                    else
                                    {
                                        if (_oldItems.Count != 0)
                                        {
                                            foreach (LUNItem item in _oldItems)
                                            {
                                                LUNItem lunitem = _LUNsCollection.FirstOrDefault(element => element.Name == item.Name);
                                                if (lunitem != null)
                                                    lunitem.IsChecked = item.IsChecked;
                                            }
                                        }
                                        else
                                        {
                                            foreach (LUNItem lunitem in _LUNsCollection)
                                            {
                                                lunitem.IsChecked = true;
                                            }
                                        }
                                    }
                                    IsRefreshing = false;
                                }
                            }
                        }, true);
                    }
                });
            detailsThread.Start();
        }

        public void ExportToFile()
        {
            var fileDialog = new SaveFileDialog();
            // Raised for the duration of the save dialog and cleared afterwards whether or not the
            // user saved.
            BaseApp.bFileDialogOpened = true;
            string[] nametemp = Name.Split(':');
            string cmpname = ((ISCSIItem)(Parent)).ComputerName;
            string ip = ((ISCSIItem)(Parent)).IP;
            fileDialog.FileName = nametemp[nametemp.Length - 1] + " (" + (string.IsNullOrEmpty(cmpname) ? ip : cmpname) + ").iscsi";
            fileDialog.Filter =  DTLocalization.GetString(4532);
            fileDialog.Filter = fileDialog.Filter + " (*.iscsi)|*.iscsi";
            fileDialog.InitialDirectory = Settings.IsCustomFoldersChecked ? Settings.ImagesCustomFolder : Settings.DefaultImagesFolder;
            if (fileDialog.ShowDialog() == true)
            {
                using (StreamWriter outputFile = new StreamWriter(fileDialog.FileName, false, Encoding.Unicode))
                {
                    outputFile.WriteLine("[DAEMON Tools]");
                    outputFile.WriteLine("TargetName=" + IQNName);
                    outputFile.WriteLine("TargetIP=" + (Parent as ISCSIItem).IP);
                    outputFile.WriteLine("TargetPort=" + (Parent as ISCSIItem).Port.ToString());
                    if (!string.IsNullOrEmpty(Alias))
                        outputFile.WriteLine("TargetAlias=" + Alias);
                    string login, password;
                    GetAuthentication(out login, out password);
                    if (login != "" && password != "")
                    {
                        outputFile.WriteLine("ChapTargetLogin=" + login);
                        outputFile.WriteLine("ChapTargetPassword=" + password);
                    }
                    SenderGoogleAnalytics.SendMessageEvent("iSCSI", "Export");
                }
            }
            BaseApp.bFileDialogOpened = false;
        }

        /// <summary>
        /// Used on a server. It removes every session whose portal is this server's IP, detaches
        /// the item from both parent lists and rewrites the stored server list. bServerIsRemoving
        /// stays raised until a removal result arrives, or drops at once when no session existed.
        /// </summary>
        public override void Remove()
        {
            ISCSIItem thisObj = this;
            int Count = 0;
            try
            {
                bServerIsRemoving = true;

                Count = BaseDSServiceApp.dsBusService.GetSessionsCount();
                for (int i = 0; i < Count; i++)
                {
                    TiSCSISessionInfo si = BaseDSServiceApp.dsBusService.GetSessionInfo(i);
                    if (si.bsPortal == thisObj.IP)
                    {
                        try
                        {
                            BaseDSServiceApp.dsBusService.RemoveSession(si.bsSessionId, 1, this);
                        }
                        catch (COMException)
                        {
                            BaseDSServiceApp.OnServiceStopped();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            if (Parent.ListChildren.Contains(this))
                Parent.ListChildren.Remove(this);
            if (Parent.Children.Contains(this))
                Parent.Children.Remove(this);
            SaveServersToReg(Parent as ISCSIItem);
            if (Count == 0)
                bServerIsRemoving = false;
        }

        /// <summary>
        /// The dialog is given this item, but only the port is taken back. The Port setter then
        /// starts a refresh.
        /// </summary>
        public void PropertiesServer()
        {
            ServerAndPortDialog serverDialog = new ServerAndPortDialog(this);
            serverDialog.Owner = DTLiteUltraBaseApp.m_MainWnd;
            serverDialog.Title = DTLocalization.GetString(8874);
            serverDialog.ShowDialog();
            if (serverDialog.WindowResult == MessageBoxResult.OK)
            {
                Port = serverDialog.Port;
                // The new port is saved at once, not only at the next add, remove or exit.
                SaveServersToReg(Parent as ISCSIItem);
            }
        }

        /// <summary>
        /// Refresh checks these to ignore a second request while this item is refreshing.
        /// IsRefreshing also reports them.
        /// </summary>
        private bool bIsRefreshingServer = false;
        private bool bIsRefreshingRoot = false;
        /// <summary>
        /// Runs RefreshTargets on a new thread so DNS lookups and discovery waits do not block the
        /// UI.
        /// </summary>
        public override void Refresh()
        {
            if (bIsRefreshingServer || bIsRefreshingRoot)
                return;
            refreshTargets = new Thread(() =>
            {
                RefreshTargets();
            }
            );
            refreshTargets.Start();
        }

        private void RefreshTargets()
        {
            // The root refreshes every server as a task, with a semaphore allowing three at a
            // time, and waits for all of them. Afterwards two servers with the same non-empty name
            // and port are reduced to one: the first if its state text is the offline string, else
            // the last. Example: A offline and B online, both "nas" on 3260, removes A.
            if (IsRoot)
            {
                bIsRefreshingRoot = true;
                OnPropertyChanged("IsRefreshing");
                List<Task> tasks = new List<Task>();
                Semaphore refreshSemaphore = new Semaphore(3, 3);
                for (int i = 0; i < Children.Count; i++)
                {
                    // Assumes every root child is an ISCSIItem.
                    ISCSIItem iscsiItem = (ISCSIItem)Children[i];
                    tasks.Add(new Task(() =>
                    {
                        refreshSemaphore.WaitOne();
                        iscsiItem.RefreshTargets();
                        refreshSemaphore.Release();
                    }));
                }
                foreach(Task task in tasks)
                {
                    task.Start();
                }
                Task.WaitAll(tasks.ToArray());
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    for (int i = 0; i < Children.Count; i++)
                    {
                        ISCSIItem curitem = Children[i] as ISCSIItem;
                        ISCSIItem firstItemWithSameComputerName = Children.FirstOrDefault(item => !string.IsNullOrEmpty(curitem.ComputerName) && (item as ISCSIItem).ComputerName == curitem.ComputerName && (item as ISCSIItem).Port == curitem.Port) as ISCSIItem;
                        ISCSIItem lastItemWithSameComputerName = Children.LastOrDefault(item => !string.IsNullOrEmpty(curitem.ComputerName) && (item as ISCSIItem).ComputerName == curitem.ComputerName && (item as ISCSIItem).Port == curitem.Port) as ISCSIItem;
                        if (firstItemWithSameComputerName != null && lastItemWithSameComputerName != null && firstItemWithSameComputerName != lastItemWithSameComputerName)
                        {
                            ISCSIItem removeItem = firstItemWithSameComputerName.State == DTLocalization.GetString(8435) ? firstItemWithSameComputerName : lastItemWithSameComputerName;
                            Children.Remove(removeItem);
                            ListChildren.Remove(removeItem);
                            // The entry that moved into this index is checked too.
                            i--;
                        }
                    }
                },true);
                bIsRefreshingRoot = false;
                OnPropertyChanged("IsRefreshing");
            }
            else
            {
                // A server shows an interim state text, refreshes its name and address through
                // DNS, then rediscovers its targets.
                bIsRefreshingServer = true;
                OnPropertyChanged("IsRefreshing");

                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    StateLocalizable.TranslationId = 4210;
                }, true);
                RefreshHostInfo();
                RefreshISCSIConnection();
                bIsRefreshingServer = false;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// A valid name gets a forward lookup that updates the canonical name and IPv4 address. An
        /// item with only a valid IP gets a reverse lookup for its name. Failed lookups leave the
        /// values unchanged. The setters reload the alias and announce the name.
        /// </summary>
        private void RefreshHostInfo()
        {
            if (IsRoot)
                return;
            if (string.IsNullOrEmpty(ComputerName) && string.IsNullOrEmpty(IP))
                return;
            if (Validators.ValidateComputerName(ComputerName) == null)
            {
                IPHostEntry hostInfo = null;
                try
                {
                    hostInfo = Dns.GetHostEntry(ComputerName);
                }
                catch (Exception)
                {

                }
                
                if (hostInfo != null)
                {
                    ComputerName = hostInfo.HostName;
                    IP = ISCSIItem.GetIPAddress(ComputerName);
                }
            }
            else
            {
                IPAddress serverHost;
                if (string.IsNullOrEmpty(ComputerName) && !string.IsNullOrEmpty(IP) && (Validators.ValidateIP(IP) == null) && IPAddress.TryParse(IP, out serverHost)) //IP
                {
                    try
                    {
                        IPHostEntry hostInfo = Dns.GetHostEntry(serverHost);
                        ComputerName = hostInfo.HostName;
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Blocks this thread on discovery. No result marks the server Offline and clears its
        /// targets unless a session on its IP is still alive. A result marks it Online and rebuilds
        /// one target child per discovered name, each with a state from the session list.
        /// </summary>
        private void RefreshISCSIConnection()
        {
            if (IsRoot)
                return;
            // Reset before the call so only this discovery's callback releases the wait.
            eDiscoverFinished.Reset();
            try
            {
                BaseDSServiceApp.dsBusService.DiscoverTargets(IP, (int)Port, this);
            }
            catch (Exception ex) when (ex is COMException || BaseDSServiceApp.dsBusService == null)
            {
                // No callback comes after a failed call, nor without a bus service: the server reads as offline.
                ISCSITargets = null;
                eDiscoverFinished.Set();
                BaseDSServiceApp.OnServiceStopped();
            }
            eDiscoverFinished.WaitOne();
            if (ISCSITargets == null)
            {
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    targetState = TargetState.Offline;
                    StateLocalizable.TranslationId = 8435;
                    if(!SessionIsAlive())
                        ListChildren.Clear(); 
                }, true);
                return;
            }
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                targetState = TargetState.Online;
                StateLocalizable.TranslationId = 8434;
                ListChildren.Clear(); 
            }, true);
            int Count = ISCSITargets.GetCount();
            for (int i = 0; i < Count; i++)
            {
                string itemName = ISCSITargets.GetItem(i);
                ISCSIItem targetitem = new ISCSIItem();
                // Parent must be set before GetTargetState, which reads the parent's IP.
                targetitem.Parent = this;
                targetitem.ComputerName = itemName;
                targetitem.IsTreeItem = false;
                targetitem.itemType = ItemType.ISCSI;
                var state = GetTargetState(targetitem);
                {
                    switch (state)
                    {
                        case TargetState.Connected:
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                targetitem.targetState = state;
                                targetitem.StateLocalizable.TranslationId = 8395;
                            }, true);
                            break;
                        case TargetState.Connecting:
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                targetitem.targetState = state;
                                targetitem.StateLocalizable.TranslationId = 8391;
                            }, true);
                            break;
                        default:
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                targetitem.targetState = state;
                                targetitem.StateLocalizable.TranslationId = 4674;
                            }, true);
                            break;
                    }
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        ListChildren.Add(targetitem);
                    }, true);
                }
            }
        }

        /// <summary>
        /// Progress report from the service. Cancellation is never requested.
        /// </summary>
        public void OnActionProcess(int percent, out int isCanceling)
        {
            isCanceling = 0;
        }

        /// <summary>
        /// Receives the results of mounts and session removals. Error code 1326 on a first try is
        /// kept silent. Any other code, or 1326 on a retry, goes to ErrorHandler. Every 1326 starts
        /// MountTarget(false, true), which moves on to the next step of the credential sequence.
        /// </summary>
        public void OnActionFinished(int nErrorCode)
        {
            if (bServerIsRemoving)
                bServerIsRemoving = false;
            WaitDialog.TryCloseWaitDialog();
            if(nErrorCode != 1326 || (nErrorCode == 1326 && !_firstTry))
                ErrorHandler.ProcessError(nErrorCode);
            if (nErrorCode == 1326)
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    MountTarget(false, true);
                }, true);
        }

        /// <summary>
        /// Written by the discovery callback and read after eDiscoverFinished is waited on. Null
        /// means the last discovery failed.
        /// </summary>
        public IDSiSCSIDiscoveryTargets ISCSITargets;
        public void OnDiscoverTargetsFinished(int nErrorCode, IDSiSCSIDiscoveryTargets targets)
        {
            if (nErrorCode == 0)
            {
                ISCSITargets = targets;
            }
            else
            {
                ISCSITargets = null;
            }
            eDiscoverFinished.Set();
        }


        public IDSiSCSITargetLuns TargetLuns;
        /// <summary>
        /// Stores the units, or null on error, then sets authorizationNeeded. Code 1326 always sets
        /// it. Code 87 sets it only when it was false, so a second 87 in a row clears it. Example:
        /// 87 then 87 gives true then false, and the second report ends with the generic empty-list
        /// message.
        /// </summary>
        public void OnReportLunsFinished(int nErrorCode, IDSiSCSITargetLuns luns)
        {
            if (nErrorCode == 0)
            {
                TargetLuns = luns;
            }
            else
            {
                TargetLuns = null;
            }
            if(nErrorCode == 1326)
            {
                authorizationNeeded = true;
            }
            else if(!authorizationNeeded && nErrorCode == 87)
            { 
                authorizationNeeded = true;
            }
            else
                authorizationNeeded = false;
            eReportLunsFinished.Set();
        }

    }

}
