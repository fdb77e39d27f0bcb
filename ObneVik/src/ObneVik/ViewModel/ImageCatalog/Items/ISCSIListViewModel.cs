/*
 * Keeps a root ISCSIItem whose Children are the saved servers and whose servers' ListChildren are
 * their targets, and exposes commands that act on the current selection. The constructor starts
 * two background threads. One parses the saved server list, adds and refreshes the servers, then
 * signals eInitializeServers. The other waits for that signal, then polls the session service once
 * a second while eMonitoring is set, creating target items and updating their states. OnShow and
 * OnHide set and reset eMonitoring, tree and state changes go through the main dispatcher, and on
 * application closing both threads are released and stopped and the server list is saved.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon;
using DotNetCommon.App;
using DotNetCommon.Utils;
using ObneVik.View;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.ImageCatalog.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Local = JalraLia.NET.Common.Localization.DTLocalization;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>
    /// List view model for the server tree. Servers are tree items under rootItem; targets are
    /// non-tree items in each server's ListChildren, and that difference is what IsTarget and
    /// IsServer test.
    /// </summary>
    public class ISCSIListViewModel : ListViewModel
    {
        public ISCSIListViewModel() : base()
        {
            // Both events start unsignalled. The monitor thread therefore blocks until the server
            // list has loaded and the view has been shown at least once.
            eInitializeServers = new ManualResetEvent(false);
            eMonitoring = new ManualResetEvent(false);
            bExitThreads = false;
            rootItem = new ISCSIItem();
            rootItem.NameTranslationID = 4804;
            rootItem.IsRoot = true;
            rootItem.IsTreeItem = true;
            rootItem.Parent = null;
            rootItem.itemType = ItemType.ISCSI;
            rootItem.State = "";
            // Relays every property change of the root item as a change of this view model, so
            // bindings to Name and State follow the root.
            rootItem.PropertyChanged += new PropertyChangedEventHandler((sender, args) =>
            {
                OnPropertyChanged(args.PropertyName);
            });
            // Loading runs off the UI thread because each server is refreshed in turn; reads of
            // settings and writes to the tree are marshalled back to the dispatcher inside
            // GetISCSIServersFromRegistry.
            threadInitServers = new Thread(() => { GetISCSIServersFromRegistry(); });
            threadInitServers.Start();
            // The monitor thread gets the root item as its parent. It starts at once but waits on
            // eInitializeServers before its first poll.
            threadMonitorSessions = new Thread(() => { MonitorSessionsThread(rootItem); });
            threadMonitorSessions.Start();
            _selectedItems = new ObservableCollection<ISCSIItem>();
            Icon = System.Windows.Application.Current.TryFindResource("ICSideBarISCSI") as ImageSource;
            // After a theme switch the resource is looked up again; the setter announces the new
            // image to the bindings.
            ThemeManager.Instance.OnThemeChanged += () => Icon = System.Windows.Application.Current.TryFindResource("ICSideBarISCSI") as ImageSource;

            // Keeps IsEmptyDataShown in step with the number of listed servers.
            rootItem.ListChildren.CollectionChanged += (s, e) => OnPropertyChanged("IsEmptyDataShown");
			// OnClosing stops the background threads and saves the servers before the application
			// exits.
			ObneVik.Utils.EventAggregator.OnApplicationClosing += OnClosing;
        }

        /// <summary>
        /// True when the root's list has no entries. It reads ItemsModel, which is rootItem.
        /// </summary>
        public bool IsEmptyDataShown => ItemsModel.ListChildren.Count == 0;

        /// <summary>
        /// Written by the UI thread in OnClosing and read by both background threads on every loop
        /// pass. It is volatile so that those reads see the new value.
        /// </summary>
        private volatile bool bExitThreads;
        /// <summary>
        /// Set once loading and the first refresh of every server have finished, or at once when no
        /// server setting exists. MonitorSessionsThread waits on it a single time.
        /// </summary>
        private ManualResetEvent eInitializeServers;
        /// <summary>
        /// Acts as a gate on polling: OnShow opens it, OnHide closes it, and OnClosing opens it so
        /// a waiting thread can run to its exit check.
        /// </summary>
        private ManualResetEvent eMonitoring;
        private Thread threadMonitorSessions;
        private Thread threadInitServers;

        private ISCSIItem rootItem;
        /// <summary>
        /// The item whose contents are currently shown. Null means the root; see ParentItemsModel.
        /// </summary>
        private ISCSIItem parentItemsModel;

        public override ItemModel ItemsModel => rootItem;
        /// <summary>
        /// The getter falls back to rootItem when nothing has been set. Because the setter casts
        /// with as, a value that is not an ISCSIItem is stored as null, and the getter then returns
        /// the root again.
        /// </summary>
        public override ItemModel ParentItemsModel
        {
            get
            {
                if (parentItemsModel == null)
                {
                    parentItemsModel = rootItem;
                }
                return parentItemsModel;
            }
            set
            {
                if (parentItemsModel != value)
                {
                    parentItemsModel = value as ISCSIItem;
                    OnPropertyChanged("ParentItemsModel");
                }
            }
        }
        /// <summary>
        /// Pauses session polling while the view is hidden. The monitor thread blocks at its next
        /// eMonitoring.WaitOne.
        /// </summary>
        public override void OnHide()
        {
            eMonitoring.Reset();
        }
        /// <summary>
        /// Reports the screen visit and resumes session polling.
        /// </summary>
        public override void OnShow()
        {
            DotNetCommon.Utils.SenderGoogleAnalytics.SendScreenUsage("ISCSIList");
            eMonitoring.Set();
        }
        public string Name
        {
            get
            {
                return rootItem.Name;
            }
            set
            {
                rootItem.Name = value;
            }
        }
        /// <summary>
        /// Short display name taken from localization rather than from the root item.
        /// </summary>
        public string NameShort => Local.GetString(4531);
        public string State => rootItem.State;

        /// <summary>
        /// Signals both events first so that neither thread stays blocked on WaitOne, then sets the
        /// exit flag and aborts both threads. The server list is saved after that, so the save runs
        /// after the threads have been told to stop.
        /// </summary>
        private void OnClosing()
        {
            eInitializeServers.Set();
            eMonitoring.Set();
            bExitThreads = true;
            if (threadInitServers != null)
            {
                threadInitServers.Abort();
            }
            if (threadMonitorSessions != null)
            {
                threadMonitorSessions.Abort();
            }
            rootItem.SaveServersToReg(rootItem);
        }

        /// <summary>
        /// Selection kept by the view through the three methods below. Every command decision and
        /// action reads it, with index 0 as the item acted on.
        /// </summary>
        private ObservableCollection<ISCSIItem> _selectedItems;
        public void DeSelectAll()
        {
            _selectedItems.Clear();
        }
        /// <summary>
        /// Nothing prevents duplicates: adding the same item twice puts it in the list twice, and
        /// Remove then takes out only one copy.
        /// </summary>
        public void SelectISCSIItem(ISCSIItem item)
        {
            _selectedItems.Add(item);
        }
        public void DeSelectISCSIItem(ISCSIItem item)
        {
            _selectedItems.Remove(item);
        }
        /// <summary>
        /// Settings key under which the base list stores its sort state.
        /// </summary>
        protected override string RegistrySaveKey => "ISCSISort";
        protected override bool IsICList => true;

        /// <summary>The page's State column sorts by the state shown; every other column by the name.</summary>
        protected override IComparable SortKey(ItemModel item, SortBy sortBy)
        {
            return sortBy == SortBy.State ? (item as ISCSIItem)?.State ?? "" : item.Name ?? "";
        }

        private void GetISCSIServersFromRegistry()
        {
            string sServerPort = "";
            // The settings store is read on the main dispatcher. The value is copied out through
            // the captured local before this thread goes on.
            ThreadHelper.ExecuteInMainDispatcher(() => {
                sServerPort = BaseApp.settings.GetString("ISCSIServer", "ISCSIConfig", "");
            }, true);
            // A null setting means there is nothing to load, so the monitor thread is released at
            // once. Servers are then neither sorted nor refreshed.
            if(sServerPort == null)
            {
                eInitializeServers.Set();
                return;
            }
            if (sServerPort.Length > 0)
            {
                int fromIndex = 0;
                int toIndex = 0;
                while(true)
                {
                    if (bExitThreads)
                    {
                        break;
                    }
                    // Each search starts at the position after the previous bracket, so the pairs
                    // are matched in order: the n-th "[" goes with the n-th "]".
                    fromIndex = sServerPort.IndexOf("[", fromIndex) + 1;
                    toIndex = sServerPort.IndexOf("]", toIndex) + 1;
                    if (fromIndex < 1 || toIndex < 1)
                    {
                        break;
                    }
                    string substr = sServerPort.Substring(fromIndex, toIndex - fromIndex - 1);
                    int indexDelim = substr.IndexOf("@");
                    // An entry without "@" ends parsing, and every later entry is skipped too.
                    if (indexDelim < 0)
                    {
                        break;
                    }
                    string sIpOrName = substr.Substring(0, indexDelim);
                    // Everything after the first "@" is the port text, so "host@3260" gives
                    // "3260".
                    string sPort = substr.Substring(indexDelim + 1, substr.Length - indexDelim - 1);
                    ISCSIItem serverItem = new ISCSIItem();
                    // The text is tried first as a computer name and then as an IP address; the
                    // validators return null when the text passes.
                    if (Validators.ValidateComputerName(sIpOrName) == null)
                    {
                        serverItem.ComputerName = sIpOrName;
                    }
                    else
                    {
                        if (Validators.ValidateIP(sIpOrName) == null)
                        {
                            serverItem.IP = sIpOrName;
                        }
                        else
                        {
                            // An entry that is no name and no address is skipped; the later ones still load.
                            continue;
                        }
                    }
                    // A port that does not parse becomes 0, because TryParse leaves the out value
                    // at zero on failure.
                    uint.TryParse(sPort, out uint nPort);
                    serverItem._port = nPort;
                    serverItem.IsTreeItem = true;
                    serverItem.itemType = ItemType.ISCSI;
                    serverItem.Parent = rootItem;
                    // Adds the server on the dispatcher, and only when no existing server has the
                    // same IP and port, or the same computer name and port. Listing the same entry
                    // twice therefore yields a single item.
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        var existing = rootItem.Children.FirstOrDefault(item => (!string.IsNullOrEmpty((item as ISCSIItem).IP) && ((item as ISCSIItem).IP == serverItem.IP && (item as ISCSIItem).Port == serverItem.Port)) ||
                                                (!string.IsNullOrEmpty((item as ISCSIItem).ComputerName) && ((item as ISCSIItem).ComputerName == serverItem.ComputerName && (item as ISCSIItem).Port == serverItem.Port)));
                        if (existing == null)
                        {
                            rootItem.Children.Add(serverItem);
                            rootItem.ListChildren.Add(serverItem);
                        }
                    }, true);
                }
                // Sorts the tree and rebuilds the filtered collection once, after all entries have
                // been added.
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    rootItem.Sort(true, null, true);
                    InitFilteredImageCollection();
                }, true);
            }
            InitISCSIServers();
        }

        /// <summary>
        /// Refreshes each server in turn on the calling background thread. Only after every refresh
        /// does it set eInitializeServers, so the first poll sees servers that have already been
        /// refreshed.
        /// </summary>
        private void InitISCSIServers()
        {
            for (int i = 0; i < rootItem.Children.Count; i++)
            {
                ((ISCSIItem)rootItem.Children[i]).Refresh();
            }
            eInitializeServers.Set();
        }

        /// <summary>
        /// One polling pass. It returns false when the exit flag is set, and the calling loop then
        /// ends. A session on a server being removed is skipped, and a pass that throws returns
        /// true so that polling goes on.
        /// </summary>
        private bool MonitorSessionsState(ISCSIItem parent)
        {
            try
            {
                // Sessions are read by index from 0 to count-1 as reported by the service at the
                // start of the pass.
                var count = BaseDSServiceApp.dsBusService.GetSessionsCount();
                for (int i = 0; i < count; i++)
                {
                    if (bExitThreads)
                    {
                        return false;
                    }
                    var info = BaseDSServiceApp.dsBusService.GetSessionInfo(i);
                    // Sessions with no portal are ignored.
                    if (info.bsPortal != null && parent.Children != null)
                    {
                        // The server is matched by IP and port only. A server saved under a
                        // computer name does not match here and is handled by the branch that adds
                        // a server.
                        ISCSIItem _serverItem = parent.Children.FirstOrDefault(item =>
                                                        (item as ISCSIItem).IP == info.bsPortal && (item as ISCSIItem).Port == info.nPort) as ISCSIItem;
                        if (_serverItem != null)
                        {
                            if (_serverItem.ListChildren.Count > 0)
                            {
                                // Targets are matched by IQN name among the server's listed
                                // targets.
                                ISCSIItem _targetItem = _serverItem.ListChildren.FirstOrDefault(item => (item as ISCSIItem).IQNName == info.bsTargetName) as ISCSIItem;
                                if (_targetItem != null)
                                {
                                    // A non-zero bConnected counts as connected and resets the
                                    // target's count of connect attempts. Zero marks the target as
                                    // Connecting and has CheckCntAttemptsToConnect look at that
                                    // count.
                                    if (info.bConnected != 0)
                                    {
                                        ThreadHelper.ExecuteInMainDispatcher(() =>
                                        {
                                            _targetItem.targetState = TargetState.Connected;
                                            _targetItem.StateLocalizable.TranslationId = 8395;
                                            _targetItem.ResetCntAttemptsToConnect();
                                        });
                                    }
                                    else
                                    {
                                        ThreadHelper.ExecuteInMainDispatcher(() =>
                                        {
                                            _targetItem.targetState = TargetState.Connecting;
                                            _targetItem.StateLocalizable.TranslationId = 8391;
                                            _targetItem.CheckCntAttemptsToConnect();
                                        });
                                    }
                                }
                                else
                                {
                                    // A session whose target is not listed yet gets a new target
                                    // item, parented to the server, with its initial state set
                                    // from bConnected.
                                    ISCSIItem _newTargetItem = new ISCSIItem();
                                    _newTargetItem.IQNName = info.bsTargetName;
                                    _newTargetItem.Parent = _serverItem;
                                    if (info.bConnected == 0)
                                    {
                                        _newTargetItem.targetState = TargetState.Connecting;
                                        ThreadHelper.ExecuteInMainDispatcher(() =>
                                        {
                                            _newTargetItem.StateLocalizable.TranslationId = 8391;
                                        });
                                    }
                                    else
                                    {
                                        _newTargetItem.targetState = TargetState.Connected;
                                        ThreadHelper.ExecuteInMainDispatcher(() =>
                                        {
                                            _newTargetItem.StateLocalizable.TranslationId = 8395;
                                        });
                                    }
                                    ThreadHelper.ExecuteInMainDispatcher(() =>
                                    {
                                        // The new item is added on the dispatcher because
                                        // ListChildren is bound to the UI.
                                        _serverItem.ListChildren.Add(_newTargetItem);
                                    });
                                }
                            }
                            else
                            {
                                // Same creation as above, for a server that has no listed targets
                                // yet.
                                ISCSIItem _newTargetItem = new ISCSIItem();
                                _newTargetItem.IQNName = info.bsTargetName;
                                _newTargetItem.Parent = _serverItem;
                                if (info.bConnected == 0)
                                {
                                    _newTargetItem.targetState = TargetState.Connecting;
                                    ThreadHelper.ExecuteInMainDispatcher(() =>
                                    {
                                        _newTargetItem.StateLocalizable.TranslationId = 8391;
                                    });
                                }
                                else
                                {
                                    _newTargetItem.targetState = TargetState.Connected;
                                    ThreadHelper.ExecuteInMainDispatcher(() =>
                                    {
                                        _newTargetItem.StateLocalizable.TranslationId = 8395;
                                    });
                                }
                                ThreadHelper.ExecuteInMainDispatcher(() =>
                                {
                                    _serverItem.ListChildren.Add(_newTargetItem);
                                });
                            }
                        }
                        else
                        {
                            // A session on a server that is not listed. While a server is being
                            // removed, this session is skipped.
                            if (ISCSIItem.bServerIsRemoving == true)
                            {
                                continue;
                            }
                            // The shared bServerIsAdding flag allows only one automatic add at a
                            // time. This thread then blocks on eServerAddingFinished until the add
                            // reports that it is done.
                            if (ISCSIItem.bServerIsAdding == false)
                            {
                                ISCSIItem.bServerIsAdding = true;
                                parent.AddServer(info.bsPortal, info.nPort, false);
                                parent.eServerAddingFinished.WaitOne();
                            }
                        }
                    }
                }
                // Second pass over every listed target: each target's state is asked for again
                // through GetTargetState and applied on the dispatcher, together with the
                // translation ID that goes with that state. Any state other than Connected or
                // Connecting gets the third ID.
                for (int i = 0; i < parent.Children.Count; i++)
                {
                    var serverItem = parent.Children[i] as ISCSIItem;
                    if (serverItem != null)
                    {
                        for (int j = 0; j < serverItem.ListChildren.Count; j++)
                        {
                            ISCSIItem _targetItem = serverItem.ListChildren[j] as ISCSIItem;
                            TargetState _state = ISCSIItem.GetTargetState(_targetItem);
                            if (_state == TargetState.Connected)
                            {
                                ThreadHelper.ExecuteInMainDispatcher(() =>
                                {
                                    _targetItem.targetState = _state;
                                    _targetItem.StateLocalizable.TranslationId = 8395;
                                });
                            }
                            else if (_state == TargetState.Connecting)
                            {
                                ThreadHelper.ExecuteInMainDispatcher(() =>
                                {
                                    _targetItem.targetState = _state;
                                    _targetItem.StateLocalizable.TranslationId = 8391;
                                });
                            }
                            else
                            {
                                ThreadHelper.ExecuteInMainDispatcher(() =>
                                {
                                    _targetItem.targetState = _state;
                                    _targetItem.StateLocalizable.TranslationId = 4674;
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Waits once for the server list to load. Each loop turn then waits until polling is
        /// allowed, sleeps one second and runs one pass. The loop ends when the exit flag is set or
        /// a pass returns false.
        /// </summary>
        private void MonitorSessionsThread(ISCSIItem parent)
        {
            try
            {
                eInitializeServers.WaitOne();
                do
                {
                    eMonitoring.WaitOne();
                    Thread.Sleep(1000);
                } while (!bExitThreads && MonitorSessionsState(parent));
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Toggles the first selected item: when it is neither Connected nor Connecting it is
        /// mounted with MountTarget(true, false), otherwise it is disconnected. An empty selection
        /// does nothing.
        /// </summary>
        public void ConnectOrDisconnect()
        {
            if (_selectedItems != null && _selectedItems.Count > 0)
            {
                if (!IsTargetConnected())
                {
                    _selectedItems[0].MountTarget(true, false);
                }
                else
                {
                    _selectedItems[0].Disconnect();
                }
            }
        }

        #region Relay Commands

        /// <summary>
        /// A target is a single selected item that is not a tree item; servers and the root are
        /// tree items.
        /// </summary>
        bool IsTarget()
        {
            if (_selectedItems.Count == 1 && _selectedItems[0].IsTreeItem == false)
                return true;
            return false;
        }
        /// <summary>
        /// Connecting counts as connected, so Unmount becomes available while a connection is still
        /// being set up. Reads index 0, so the caller must make sure the selection is not empty.
        /// </summary>
        bool IsTargetConnected()
        {
            if (_selectedItems[0].targetState == TargetState.Connected ||
                _selectedItems[0].targetState == TargetState.Connecting)
            {
                return true;
            }
            return false;
        }
        bool IsTargetConnecting()
        {
            if (_selectedItems[0].targetState == TargetState.Connecting)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True only when the selection is not empty and every selected item is a tree item other
        /// than the root. A mixed selection of servers and targets returns false.
        /// </summary>
        bool IsServer()
        {
            if (_selectedItems.Count > 0)
            {
                if (_selectedItems.Count != _selectedItems.ToList().FindAll(item => item.IsTreeItem && !item.IsRoot).Count)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        RelayCommand _addServerCommand;
        public ICommand AddServerCommand
        {
            get
            {
                if (_addServerCommand == null)
                {
                    _addServerCommand = new RelayCommand(AddServer, () => CanAddServer);

                }
                return _addServerCommand;
            }
        }
        /// <summary>
        /// A server can be added only while the root level is shown, not while a server's targets
        /// are shown.
        /// </summary>
        private bool CanAddServer
        {
            get
            {
                if (ParentItemsModel != null && ParentItemsModel.IsRoot)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Opens the modal server and port dialog over the main window. The server is added only
        /// when the dialog closed with OK; the true argument differs from the false passed by the
        /// monitor thread's automatic add.
        /// </summary>
        public void AddServer()
        {
            ServerAndPortDialog _ServerAndPortDialog = new ServerAndPortDialog();
            _ServerAndPortDialog.Owner = DTLiteUltraBaseApp.m_MainWnd;
            _ServerAndPortDialog.ShowDialog();
            if (_ServerAndPortDialog.WindowResult == MessageBoxResult.OK)
            {
                rootItem.AddServer(_ServerAndPortDialog.ServerName, _ServerAndPortDialog.Port, true);
            }
        }
        RelayCommand _showHelpFromISCSICommand;
        public ICommand ShowHelpFromISCSICommand
        {
            get
            {
                if (_showHelpFromISCSICommand == null)
                {
                    _showHelpFromISCSICommand = new RelayCommand(ShowHelpFromISCSI);
                }
                return _showHelpFromISCSICommand;
            }
        }
        public void ShowHelpFromISCSI()
        {
            DSUtils.GoUrl("https://help.example/advanced/iscsi");
        }
        RelayCommand _showTargetsSettingsCommand;
        public ICommand ShowTargetsSettingsCommand
        {
            get
            {
                if (_showTargetsSettingsCommand == null)
                {
                    _showTargetsSettingsCommand = new RelayCommand(() => ShowTargetsSettings(),
                                                               () => CanShowTargetsSettings);

                }
                return _showTargetsSettingsCommand;
            }
        }
        /// <summary>
        /// Target settings are offered only at the root level and with nothing selected.
        /// </summary>
        private bool CanShowTargetsSettings
        {
            get
            {
                if (_selectedItems.Count == 0 && ParentItemsModel != null && ParentItemsModel.IsRoot)
                {
                    return true;
                }
                return false;
            }
        }
        public void ShowTargetsSettings()
        {
            TargetsSettingsDialog dlg = new TargetsSettingsDialog();
            dlg.Owner = DTLiteUltraBaseApp.m_MainWnd;
            dlg.ShowDialog();
        }


        RelayCommand _mountTargetCommand;
        public ICommand MountTargetCommand
        {
            get
            {
                if (_mountTargetCommand == null)
                {
                    _mountTargetCommand = new RelayCommand(() => Mount(), () => IsTarget() && !IsTargetConnected());

                }
                return _mountTargetCommand;
            }
        }
        /// <summary>
        /// Mounts the first selected item with the same arguments as ConnectOrDisconnect.
        /// </summary>
        public void Mount()
        {
            if (_selectedItems != null && _selectedItems.Count > 0)
            {
                _selectedItems[0].MountTarget(true, false);
            }
        }
        RelayCommand _unmountTargetCommand;
        public ICommand UnmountTargetCommand
        {
            get
            {
                if (_unmountTargetCommand == null)
                {
                    // Enabled for a single target that is Connected or Connecting.
                    _unmountTargetCommand = new RelayCommand(() => Unmount(), () => IsTarget() && IsTargetConnected());

                }
                return _unmountTargetCommand;
            }
        }
        /// <summary>
        /// Has no guard of its own; it relies on the command's can-execute check for a selected
        /// target.
        /// </summary>
        public void Unmount()
        {
            _selectedItems[0].Disconnect();
        }
        RelayCommand _removeServerCommand;
        public ICommand RemoveServerCommand
        {
            get
            {
                if (_removeServerCommand == null)
                {
                    _removeServerCommand = new RelayCommand(() => RemoveServer(), () => IsServer());
                }
                return _removeServerCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation only when at least one selected item is a tree item. After a Yes,
        /// Remove is called on every selected item, using a list copy of the selection.
        /// </summary>
        public void RemoveServer()
        {
            if (_selectedItems.Any(item => item.IsTreeItem) && DTMessageBox.Show(Local.GetString(526), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _selectedItems.ToList().ForEach(item => item.Remove());
            }
        }

        RelayCommand _propertiesServerCommand;
        public ICommand PropertiesServerCommand
        {
            get
            {
                if (_propertiesServerCommand == null)
                {
                    // Properties are offered for exactly one selected server.
                    _propertiesServerCommand = new RelayCommand(() => PropertiesServer(), () =>
                                                                                     IsServer()
                                                                                     && _selectedItems.Count == 1);

                }
                return _propertiesServerCommand;
            }
        }
        /// <summary>
        /// Repeats the single-server check, because the method is public and can be called without
        /// going through the command.
        /// </summary>
        public void PropertiesServer()
        {
            if (_selectedItems.Count == 1 && _selectedItems[0].IsTreeItem)
            {
                ISCSIItem item = _selectedItems[0];
                if (item != null)
                {
                    item.PropertiesServer();
                }
            }
        }
        RelayCommand _viewTargetLunsCommand;
        public ICommand ViewTargetLunsCommand
        {
            get
            {
                if (_viewTargetLunsCommand == null)
                {
                    // Viewing LUNs and exporting are blocked while the target is still connecting,
                    // but allowed once it is connected or in another state.
                    _viewTargetLunsCommand = new RelayCommand(() => ViewLuns(), () => IsTarget() && !IsTargetConnecting());

                }
                return _viewTargetLunsCommand;
            }
        }
        public void ViewLuns()
        {
            _selectedItems[0].ViewLuns();
        }
        RelayCommand _exportToFileCommand;
        public ICommand ExportToFileCommand
        {
            get
            {
                if (_exportToFileCommand == null)
                {
                    _exportToFileCommand = new RelayCommand(() => ExportToFile(), () => IsTarget() && !IsTargetConnecting());

                }
                return _exportToFileCommand;
            }
        }
        public void ExportToFile()
        {
            _selectedItems[0].ExportToFile();
        }
        RelayCommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                if (_refreshCommand == null)
                {
                    _refreshCommand = new RelayCommand(() => Refresh(), () => true);
                }
                return _refreshCommand;
            }
        }
        /// <summary>
        /// A single selected server is refreshed by itself. In every other case, including a
        /// selected target or multiple items, the shown level is refreshed: the field
        /// parentItemsModel when it is set, otherwise the root.
        /// </summary>
        public void Refresh()
        {
            if (_selectedItems.Count == 1 && _selectedItems[0].IsTreeItem)
            {
                _selectedItems[0].Refresh();
            }
            else
            {
                if (parentItemsModel != null)
                {
                    parentItemsModel.Refresh();
                }
                else
                {
                    rootItem.Refresh();
                }
            }
        }

        #endregion
    }
}
