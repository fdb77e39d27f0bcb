/*
 * Runs privileged disk and system operations either in-process through AdminOperationsService,
 * when the current user already holds administrator rights, or in an elevated helper process
 * reached over a WCF duplex named pipe. Every public operation follows the same path: check
 * IsAdminRigts, otherwise make sure the helper is running (StartService), wait for it to answer
 * (Ping), then call the same operation through PipeProxy. The channel factory is rebuilt whenever
 * CallbackInstance changes, and PipeProxy lazily replaces a null, faulted or closed channel.
 * Failures on the non-admin path come back as each method's default or error value, often after a
 * localized message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel.Description;
using DTUltraHelper;
using DTUltraHelper.SharedClasses;
using UacHelper.SharedClasses;
using System.Windows;
using System.Security.Principal;
using System.Threading;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using System.Security.AccessControl;

namespace ObneVik.AdminRightsFeatures
{
    public partial class AdminOperationsDecider
    {
        /// <summary>
        /// Evaluated on every access rather than cached, so each operation checks the Administrator
        /// role of the current Windows identity again.
        /// </summary>
        public bool IsAdminRigts
        {
            get
            {
                return UACHelper.IsAdminRights();
            }
        }

        /// <summary>
        /// The setter only stores the channel; RecreateFactory assigns null here so the next read
        /// builds a channel from the new factory.
        /// </summary>
        public IAdminRequiredOperations PipeProxy
        {
            set
            {
                pipeProxy = value;
            }
            get
            {
                IClientChannel channel = ((IClientChannel)pipeProxy);
                // The null test runs first, so channel.State is read only for an existing proxy;
                // casting a null proxy just yields null.
                if (pipeProxy == null || channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closed)
                {
                    try
                    {
                        if (pipeProxy != null)
                        {
                            // A faulted channel is aborted and a closed one is disposed; any
                            // exception during this cleanup is ignored because a new channel is
                            // created regardless.
                            if (channel.State == CommunicationState.Faulted)
                                channel.Abort();
                            if (channel.State == CommunicationState.Closed)
                            {
                                channel.Dispose();
                            }
                            pipeProxy = null;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    // Relies on pipeFactory already existing, which the constructor ensures by
                    // setting CallbackInstance; after this, the 10-minute operation timeout is
                    // applied on every read, to new and reused channels alike.
                    pipeProxy = pipeFactory.CreateChannel();
                }

                ((IClientChannel)pipeProxy).OperationTimeout = TimeSpan.FromMinutes(10);
                return pipeProxy;
            }
        }

        /// <summary>
        /// Launcher for the elevated helper; StartService sets its arguments and starts it.
        /// </summary>
        Process process;
        IWriteUsbProgressCallback _callbackInstance;
        /// <summary>
        /// Setting the callback forwards it to the in-process service and rebuilds the pipe
        /// factory, because a DuplexChannelFactory takes its callback object when it is
        /// constructed; the current proxy is dropped with it.
        /// </summary>
        public IWriteUsbProgressCallback CallbackInstance
        {
            get { return _callbackInstance; }
            set
            {
                _callbackInstance = value;
                if (adminOperationsService != null)
                    adminOperationsService.Callback = value;
                RecreateFactory();
            }
        }

        public AdminOperationsDecider()
        {
            process = new System.Diagnostics.Process();
            // The helper executable is expected beside the executing assembly, and the "runas"
            // verb makes Windows ask for elevation when it starts.
            process.StartInfo = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DTLiteHelper.exe");
            process.StartInfo.Verb = "runas";

            // The service must exist before CallbackInstance is assigned, since the setter
            // forwards the callback to it; that assignment also builds the first channel factory.
            adminOperationsService = new AdminOperationsService();
            CallbackInstance = new ViewModel.Wizards.CallbackHandlerDummy();
            // These are static, so the daemon engine and the synchronization context captured here
            // (null if the constructing thread has none) are shared by every
            // AdminOperationsService instance.
            AdminOperationsService.DaemonEngine = BaseApp.daemonEngine;
            AdminOperationsService.SynchronizationContext = System.Threading.SynchronizationContext.Current;
        }

        private void RecreateFactory()
        {
            // All four binding timeouts are 10 minutes, matching the operation timeout applied in
            // PipeProxy.
            NetNamedPipeBinding namedPipedbinding = new NetNamedPipeBinding();
            namedPipedbinding.SendTimeout = TimeSpan.FromMinutes(10);
            namedPipedbinding.CloseTimeout = TimeSpan.FromMinutes(10);
            namedPipedbinding.OpenTimeout =TimeSpan.FromMinutes(10);
            namedPipedbinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            // The helper process has to host the service on this same pipe address for calls to
            // connect.
            pipeFactory = new DuplexChannelFactory<IAdminRequiredOperations>(CallbackInstance, namedPipedbinding, new EndpointAddress(@"net.pipe://localhost/DT10PipeBame"));
            PipeProxy = null;
        }

        /// <summary>
        /// Retries for about five seconds: spend steps 0, 1000, 2000, 3000, 4000, so there are at
        /// most five attempts, each followed by a one-second sleep when it throws. The first
        /// attempt that does not throw returns its result, so a false reply ends the wait at once.
        /// Each attempt reads PipeProxy, so a faulted channel is replaced between tries.
        /// </summary>
        public bool Ping()
        {
            int timeout = 5000;
            int period = 1000;
            int spend = 0;
            while (spend < timeout)
            {
                try
                {
                    return PipeProxy.Ping();
                }
                catch (Exception ex)
                {
                }
                spend += period;
                Thread.Sleep(period);
            }
            return false;
        }

        /// <summary>
        /// Acts only on the non-admin path. It reads the pipeProxy field rather than the property,
        /// so no new channel is created; a null or broken channel throws and the exception is
        /// ignored.
        /// </summary>
        public void SendShutdownCommand()
        {
            try
            {
                if (!IsAdminRigts)
                    pipeProxy.SendShutdownCommand();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// If the helper cannot be started or does not answer, nothing is reported. A timeout shows
        /// a localized error and the helper is still told to shut down; any other exception
        /// propagates and skips the shutdown.
        /// </summary>
        public void InstallBusService()
        {
            if (IsAdminRigts)
                adminOperationsService.InstallBusService();
            else
                if (StartService())
                {
                    if (Ping())
                    {
                        try
                        {
                            PipeProxy.InstallBusService();
                        }
                        catch (TimeoutException)
                        {
                            DTMessageBox.Show(BaseApp.m_MainWnd, Localization.GetString(8737), "Initialization Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        SendShutdownCommand();
                    }
                }
        }

        /// <summary>
        /// Both outputs start at 0, so the false paths (helper not started or not answering) report
        /// no admin or reboot requirement. Unlike the disk operations, this method shuts the helper
        /// down after a successful remote call.
        /// </summary>
        public bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
        {
            adminRequired = 0;
            rebootRequired = 0;
            if (IsAdminRigts)
            {
                adminOperationsService.Initialization(WndHandle, out adminRequired, out rebootRequired);
                return true;
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        PipeProxy.Initialization(WndHandle, out adminRequired, out rebootRequired);
                        SendShutdownCommand();
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns 1 when the helper starts but does not answer (after a message box) and 4 when it
        /// cannot be started; otherwise the value from whichever side did the work.
        /// </summary>
        public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize)
        {
            int result = 1;
            if (IsAdminRigts)
                result = adminOperationsService.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    result = 4;
            }
            return result;
        }

        /// <summary>
        /// Both failure paths return 1, so the result alone does not tell a failed start from a
        /// failed ping.
        /// </summary>
        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            int result = 1;
            if (IsAdminRigts)
                result = adminOperationsService.SetMarkerOfBootablePartition(driveLetter);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.SetMarkerOfBootablePartition(driveLetter);
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns false on every failure path; on the pipe path a copy of the list made with
        /// ToList is sent.
        /// </summary>
        public bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions)
        {
            bool result = false;
            if (IsAdminRigts)
                result = adminOperationsService.SetFileAssociations(listImageExtensions);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.SetFileAssociations(listImageExtensions.ToList());
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return result;

        }

        /// <summary>
        /// A helper that cannot be started yields CommmunicationError, while one that does not
        /// answer leaves NotFormated after the message box.
        /// </summary>
        public WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize)
        {
            WriteFlashResult result = WriteFlashResult.NotFormated;
            if (IsAdminRigts)
                result = adminOperationsService.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    result = WriteFlashResult.CommmunicationError;
            }
            return result;
        }

        /// <summary>
        /// Treats the helper as running when the named mutex DT10MutexName can be opened; the
        /// handle is closed at once since only its existence matters. True after Process.Start
        /// means only that a launch happened; Ping is what waits for the pipe to accept calls.
        /// </summary>
        private bool StartService()
        {
            try
            {
                Mutex mutex = Mutex.OpenExisting("DT10MutexName");
                mutex.Close();
                return true;
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                try
                {
                    process.StartInfo.Arguments = "wcfMode";
                    // Process.Start throws if the launch fails, for example when the elevation
                    // prompt is declined, and that case returns false.
                    process.Start();
                    return true;
                }
                catch (Exception ex1)
                {
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure opening the mutex, such as lacking access to it, counts as the
                // helper being unavailable.
                return false;
            }
        }
        /// <summary>
        /// Returns false on every failure path; the async value is passed unchanged to whichever
        /// side performs the work.
        /// </summary>
        public bool CreateBootableFlash(string imagePath, string drive, string password, EngineLib.BootableImageOS os, int async)
        {
            bool result = false;
            if (IsAdminRigts)
                result = adminOperationsService.CreateBootableFlash(imagePath, drive, password, os, async);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.CreateBootableFlash(imagePath, drive, password, os, async);
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return result;
        }


        /// <summary>
        /// Starts as ErrorOccured and keeps it on every failure path; only a completed local or
        /// remote call replaces it.
        /// </summary>
        public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
        {
            var result = GenericUacOperationResult.ErrorOccured;
            if (IsAdminRigts)
                result = adminOperationsService.AddMountPoint(volumeName, mountPoint);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.AddMountPoint(volumeName, mountPoint);
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    result = GenericUacOperationResult.ErrorOccured;
            }
            return result;
        }

        /// <summary>
        /// Same flow as AddMountPoint, with ErrorOccured when the helper cannot be started or does
        /// not answer.
        /// </summary>
        public GenericUacOperationResult DeleteMountPoint(string mountPoint)
        {
            var result = GenericUacOperationResult.ErrorOccured;
            if (IsAdminRigts)
                result = adminOperationsService.DeleteMountPoint(mountPoint);
            else
            {
                if (StartService())
                {
                    if (Ping())
                        result = PipeProxy.DeleteMountPoint(mountPoint);
                    else
                        DTMessageBox.Show(Localization.GetString(4801).Replace("{0}", "UAC"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    result = GenericUacOperationResult.ErrorOccured;
            }
            return result;
        }
    }
}
