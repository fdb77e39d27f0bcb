/*
 * Scans the local IPv4 subnets for hosts that accept TCP connections on the port typed in PortBox,
 * and lists those that answer a target discovery so the user can pick one into ServerBox. A scan
 * starts when the content is first rendered or when Refresh is clicked. A background thread probes
 * addresses .1 to .254 of each local IPv4 address's first three octets and starts one worker
 * thread per responding host, registering it in threadsList. Each worker runs DiscoverTargets,
 * waits for eDiscoverFinished, and adds "name (ip)" or the bare IP to ServersList. A one-second
 * timer started after probing prunes finished workers and ends the search when none remain;
 * closing the window empties threadsList, which tells pending workers to skip their work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.Controls.Buttons;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using ObneVik.ViewModel.ImageCatalog.Items;
using DotNetCommon.App;

namespace ObneVik.View.SecondaryWindows
{
    public partial class FindServersDialog : BaseSecondaryWindow
    {
        /// <summary>
        /// Set to true only when the user accepts a server through OK, a double-click or Enter; the
        /// caller reads it through getNeedClosePrevWindow.
        /// </summary>
        private bool needClosePrevWindow;
        /// <summary>
        /// Parsed from PortBox by the scan thread, then read by the probe in shouldCheckAddress and
        /// by every worker thread.
        /// </summary>
        private uint nPort;
        /// <summary>
        /// The thread that runs the probe loop; it is the only thread AbortThreads aborts.
        /// </summary>
        private Thread threadMain;
        /// <summary>
        /// Holds one thread per host that accepted the probe and is guarded by its own lock. An
        /// empty list also tells workers not to start or report discovery, which is how closing the
        /// dialog cancels them.
        /// </summary>
        private List<Thread> threadsList;
        /// <summary>
        /// Ticks every second on a thread-pool thread. It starts only after probing ends and stops
        /// through StopSearch.
        /// </summary>
        private System.Timers.Timer aTimer;

        public FindServersDialog(string sPort)
        {
            InitializeComponent();
            WindowResult = MessageBoxResult.None;
            DataContext = new FindServersDialogVM();
            threadsList = new List<Thread>();

            aTimer = new System.Timers.Timer(1000);
            aTimer.Elapsed += OnTimedEvent;
            PortBox.Text = sPort;
            // The first scan waits for ContentRendered so that PortBox, the label and the list
            // exist and are shown before the scan resets them.
            ContentRendered += (o, e) => { RefreshServersInternal(); };
            needClosePrevWindow = false;
        }

        //Обработка нажатия кнопки Cancel
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void DataWindow_Closing(object sender, CancelEventArgs e)
        {
            StopSearch();

            // With workers still registered, AbortThreads is queued from a new thread through the
            // main dispatcher. It therefore runs after this Closing handler has returned, not
            // inline.
            if (threadsList.Count == 0)
            {
                AbortThreads();
            }
            else
            {
                Thread threadLocal = new Thread(() =>
                                                {
                                                    ThreadHelper.ExecuteInMainDispatcher(() =>
                                                                                         {
                                                                                             AbortThreads();
                                                                                         }, true);
                                                });
                threadLocal.Start();
            }
        }

        private void AbortThreads()
        {
            if (threadMain != null && threadMain.IsAlive)
            {
                // Only the probe thread is aborted. Workers are not aborted; they stop because the
                // cleared list makes their Count checks fail.
                threadMain.Abort();
            }
            lock (threadsList)
            {
                // Clearing under the lock keeps the timer's pruning loop from seeing a partly
                // modified list.
                threadsList.Clear();
            }
        }

        private void StopSearch()
        {
            // Checking Enabled makes a second call a no-op, so the finished label and button are
            // set once per scan. The timer thread calls this holding the thread list's lock, so it
            // posts the update and does not wait for the UI thread, which may be waiting for that lock.
            if (aTimer.Enabled)
            {
                aTimer.Stop();
                JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(() =>
                                          {
                                              LabelServersFound.Text = DTLocalization.GetString(DTLocalization.StringID.IDS_FIND_SERVERS_FINISHED);
                                              (DataContext as FindServersDialogVM).IsRefreshing = true;
                                          });
            }
        }

        /// <summary>
        /// Обработка нажатия кнопки OK
        /// </summary>
        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If the name or port does not validate, nothing is set and the dialog stays open.
            if (ServerAndPortDialog.IsValidServerNameAndPort(getServerName(), getServerPort()))
            {
                needClosePrevWindow = true;
                WindowResult = MessageBoxResult.OK;
                Close();
            }
        }

        public string getServerName()
        {
            return ServerBox.Text;
        }

        public string getServerPort()
        {
            return PortBox.Text;
        }

        /// <summary>
        /// False unless the dialog was closed by accepting a server.
        /// </summary>
        public bool getNeedClosePrevWindow()
        {
            return needClosePrevWindow;
        }

        private void RefreshServers_Click(object sender, RoutedEventArgs e)
        {
            RefreshServersInternal();
        }

        private void RefreshServersInternal()
        {
            (DataContext as FindServersDialogVM).IsRefreshing = false;
            // IsRefreshing is false while a scan runs and goes back to true in StopSearch, so the
            // two methods bracket each scan.
            LabelServersFound.Text = DTLocalization.GetString(DTLocalization.StringID.IDS_FIND_SERVERS_IN_PROGRESS);
            ServersList.Items.Clear();

            threadMain = new Thread(() =>
                                    {
                                        try
                                        {
                                            ThreadHelper.ExecuteInMainDispatcher(()=>
                                                                                 {
                                                                                     // WPF controls can only be read on their own thread,
                                                                                     // so the port is read through the dispatcher. A
                                                                                     // non-numeric or negative port throws here, the
                                                                                     // empty catch below swallows it, and no host is
                                                                                     // probed. The timer still starts, finds an empty
                                                                                     // list on its first tick and reports the search
                                                                                     // finished.
                                                                                     nPort = Convert.ToUInt32(PortBox.Text);
                                                                                 }, true);

                                            IPAddress[] hostIPs = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList;

                                            // for 192.168.15.y, where y is 1-254
                                            foreach (IPAddress curr in Array.FindAll(hostIPs, (a) => a.AddressFamily == AddressFamily.InterNetwork))
                                            {
                                                string IP_ADDRESS = curr.ToString();
                                                string ipPrefix = IP_ADDRESS.Substring(0, IP_ADDRESS.LastIndexOf(".") + 1);

                                                if (curr != null)
                                                {
                                                    for (int i = 1; i < 255; ++i)
                                                    {
                                                        string ipServer = ipPrefix + Convert.ToString(i);
                                                        // Probing is sequential on this thread, and each
                                                        // address waits up to 10 ms, so one local address
                                                        // costs at most about 254 × 10 ms ≈ 2.5 s before
                                                        // worker threads finish.
                                                        if (shouldCheckAddress(IP_ADDRESS, ipServer))
                                                        {
                                                            Thread threadLocal = new Thread(DoThreadServer);
                                                            // The lock keeps this add from racing the timer's
                                                            // pruning or AbortThreads.
                                                            lock (threadsList)
                                                            {
                                                                threadsList.Add(threadLocal);
                                                            }
                                                            // The address string is passed as the thread's start
                                                            // argument, which DoThreadServer casts back to
                                                            // string.
                                                            threadLocal.Start(ipServer);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception) {}


                                        // The timer starts only after every address has been
                                        // probed, so an early empty list cannot end the search
                                        // while probing is still under way.
                                        ThreadHelper.ExecuteInMainDispatcher(()=>
                                                                             {
                                                                                 aTimer.Start();
                                                                             }, true);

                                    });
            threadMain.Start();
        }


        private bool shouldCheckAddress(string ipHost, string ipServer)
        {
            // The machine's own address is skipped.
            if (ipHost == ipServer)
            {
                return false;
            }

            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    // The host counts only if the connection completes within 10 ms. A refused or
                    // failed connection that faults inside that window makes Wait throw, and the
                    // catch returns false. The using block disposes the client in every case.
                    if(!tcpClient.ConnectAsync(ipServer, Convert.ToInt32(nPort)).Wait(10))
                    {
                        return false;
                    }
                }
                catch(Exception)
                {
                    return false;
                }
            }

            return true;
        }


        private void DoThreadServer(object data)
        {

             string strIpServer = (string)data;

                // Each worker owns its own ISCSIItem; the event is reset so the wait below blocks
                // until discovery signals it.
                ISCSIItem itemTemp = new ISCSIItem();
                itemTemp.ISCSITargets = null;
                itemTemp.eDiscoverFinished.Reset();
                try
                {

                ThreadHelper.ExecuteInMainDispatcher(() =>
                                                              {
                                                                  // An empty list means the dialog is closing, so
                                                                  // discovery is not started.
                                                                  if (threadsList.Count != 0)
                                                                  {
                                                                      try
                                                                      {
                                                                          BaseDSServiceApp.dsBusService.DiscoverTargets(strIpServer, (int) nPort, itemTemp);
                                                                      }
                                                                      catch (COMException)
                                                                      {
                                                                            // On a COM failure the event is set here, so the
                                                                            // wait below does not block on a discovery that
                                                                            // never started.
                                                                            itemTemp.ISCSITargets = null;
                                                                            itemTemp.eDiscoverFinished.Set();
                                                                      }                                                              
                                                                  }
                                                              }, true);
                }
                catch (Exception)
                {
                    itemTemp.ISCSITargets = null;
                    itemTemp.eDiscoverFinished.Set();
                }

                if (threadsList.Count != 0)
                {
                    // This wait has no timeout. It returns only when eDiscoverFinished is set,
                    // either by the catch blocks above or by the discovery started through
                    // DiscoverTargets.
                    itemTemp.eDiscoverFinished.WaitOne();
                    // A null target list means discovery failed or was skipped, and the host is
                    // not listed.
                    if (itemTemp.ISCSITargets != null)
                    {
                        IPHostEntry hostInfo = null;
                        try
                        {
                            // A failed reverse lookup falls back to listing the bare IP.
                            hostInfo = System.Net.Dns.GetHostEntry(strIpServer);
                        }
                        catch (Exception)
                        {
                            hostInfo = null;
                        }

                        ThreadHelper.ExecuteInMainDispatcher(()=>
                                                             {
                                                                 lock (ServersList)
                                                                 {
                                                                     if (hostInfo == null || hostInfo.HostName == "")
                                                                     {
                                                                         ServersList.Items.Add(strIpServer);
                                                                     }
                                                                     else
                                                                     {
                                                                         // The "name (ip)" form is what CopyIPAdress parses
                                                                         // back into an address.
                                                                         ServersList.Items.Add(string.Format("{0} ({1})", hostInfo.HostName, strIpServer));
                                                                     }
                                                                 }                                                                 
                                                             }, true);
                    }
                }
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            lock (threadsList)
            {               
                // Walking from the end lets RemoveAt drop finished threads without skipping the
                // entry that shifts into the removed slot.
                for (int i = threadsList.Count() - 1; i >= 0; --i)
                {
                    if (threadsList[i] != null && !threadsList[i].IsAlive)
                    {
                        threadsList.RemoveAt(i);
                    }
                }

                if (threadsList.Count() == 0)
                {
                    StopSearch();
                }                
            }
        }

        private void ListBoxSelectionChanged_Event(object sender, System.Windows.Controls.SelectionChangedEventArgs args)   
        {
            // Every selection change copies the selected address into ServerBox, so OK uses the
            // last selected server.
            CopyIPAdress();
        }

        private void ServersList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens without a selection. Unlike OK, this path does not run
            // IsValidServerNameAndPort.
            if (CopyIPAdress())
            {
                needClosePrevWindow = true;
                WindowResult = MessageBoxResult.OK;
                Close();
            }
        }

        private bool CopyIPAdress()
        {
            if (ServersList.SelectedItem != null)
            {
                string str = ServersList.SelectedItem.ToString();
                int indexOfBrace = str.LastIndexOf(" ");
                if (indexOfBrace >= 2)
                {
                    ServerBox.Text = str.Substring(indexOfBrace + 2, str.Length - indexOfBrace - 3);
                }
                else
                {
                    ServerBox.Text = str;
                }

                return true;
            }

            return false;            
        }

        private void ServersList_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                // Enter reuses the double-click path, and the null arguments are never read there.
                // Marking the event handled stops the ListBox from handling the key as well.
                ServersList_OnMouseDoubleClick(null, null);
                e.Handled = true;
            }
        }
    }
}
