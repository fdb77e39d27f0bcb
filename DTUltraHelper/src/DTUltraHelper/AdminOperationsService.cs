/*
 * Runs as a per-call, multi-threaded WCF service that carries out disk and system operations for a
 * client: initialising the engine, setting file associations, installing the bus service, writing
 * MBRs and partitions, formatting, writing bootable USB images and adding or removing volume mount
 * points. Engine calls go through EnsureRunInUIThread, which sends them synchronously to the
 * static SynchronizationContext when one is set, so the local result a lambda writes can be read
 * right after. When an engine step reports the volume in use and the client confirms through
 * Callback, the drive's file system is dismounted and that step is tried once more. Calls share
 * static state: the lazily created engine, ClosePending, and RunningTasksCounter, which each
 * operation raises while it runs. Formatting waits on a static AutoResetEvent that the native
 * format callback signals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.ServiceModel;
using DTUacHelper;
using EngineLib;
using UacHelper;
using UacHelper.SharedClasses;

namespace DTUltraHelper
{
    /// <summary>
    /// PerCall gives every request a fresh instance, so instance fields such as _writeFlashResult
    /// and _callback last for one call only, while the static fields are shared by calls that, with
    /// ConcurrencyMode.Multiple, may run at the same time.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.PerCall,
        UseSynchronizationContext = false
        )]
    public class AdminOperationsService : IAdminRequiredOperations
    {
        #region Private Members

        /// <summary>
        /// Set by SendShutdownCommand; this class only stores it and never acts on it.
        /// </summary>
        private static bool _closePending;
        /// <summary>
        /// Raised on entry and lowered on exit by each long operation; for CreateBootableFlash it
        /// is lowered later, in UsbWritingProgress.OnFinish.
        /// </summary>
        private static int _runningTasksCounter;
        /// <summary>
        /// Set to true whenever RunningTasksCounter changes to a positive value; nothing in this
        /// class sets it back to false.
        /// </summary>
        private static bool _resetHostWrapperWaitTimer;
        private static IDaemonProEngine daemonEngine;
        /// <summary>
        /// Result of the current Format call: reset to Succes before each FormatEx and overwritten
        /// by formatCallBack when the native format reports an error.
        /// </summary>
        private WriteFlashResult _writeFlashResult;
        /// <summary>
        /// Starts unsignalled; Format resets it and blocks on it, and formatCallBack sets it once
        /// the format ends or fails.
        /// </summary>
        private static AutoResetEvent autoEvent = new AutoResetEvent(false);

        private const int FMIFS_HARDDISK = 0xC;
        private const int FMIFS_REMOVEABLEDISK = 0xB;
        private const int MAX_PATH = 260;

        #endregion

        /// <summary>
        /// Overrides the WCF callback channel when assigned; see Callback.
        /// </summary>
        private IWriteUsbProgressCallback _callback;

        /// <summary>
        /// When null, EnsureRunInUIThread runs the action directly on the calling thread.
        /// </summary>
        public static SynchronizationContext SynchronizationContext { get; set; }

        public static IDaemonProEngine DaemonEngine
        {
            get
            {
                // Created on first read: the native entry point fills the field, then the engine's
                // activation is checked and it is initialised with no window handle, and the
                // outputs of both calls are discarded.
                if (daemonEngine == null)
                {
                    GetDTEngine(ref daemonEngine);

                    TCheckingResultInfo checkingResultInfo;

                    daemonEngine.CheckActivation((int) ActivationPurpose.apCompatibility, 0, out checkingResultInfo);

                    int adminRequired;
                    int rebootRequired;

                    daemonEngine.Initialization(IntPtr.Zero, out adminRequired, out rebootRequired);
                }
                return daemonEngine;
            }
            // Assigning a value skips the lazy creation, activation check and initialisation done
            // by the getter.
            set { daemonEngine = value; }
        }

        [DllImport("engine.dll")]
        private static extern IntPtr GetDTEngine(ref IDaemonProEngine pDaemonEngine);

        #region Static Public Properties

        public static bool ClosePending
        {
            get { return _closePending; }
            set
            {
                // Writes only on change; no event or side effect follows.
                if (_closePending != value)
                {
                    _closePending = value;
                }
            }
        }

        public static int RunningTasksCounter
        {
            get { return _runningTasksCounter; }
            set
            {
                if (_runningTasksCounter != value)
                {
                    _runningTasksCounter = value;

                    // Only a change to a value above zero sets the flag; dropping back to zero
                    // leaves it as it is.
                    if (_runningTasksCounter > 0)
                    {
                        ResetHostWrapperWaitTimer = true;
                    }
                }
            }
        }

        public static bool ResetHostWrapperWaitTimer
        {
            get { return _resetHostWrapperWaitTimer; }
            set
            {
                if (_resetHostWrapperWaitTimer != value)
                {
                    _resetHostWrapperWaitTimer = value;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true for every call, so a client can use it to see that the service answers.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        public void SendShutdownCommand()
        {
            App.TraceWrite("Recieved Server shutdown command");
            ClosePending = true;
        }

        /// <summary>
        /// On the very first engine use this initialises twice: DaemonEngine first initialises with
        /// IntPtr.Zero, then this call passes the client's window handle; the return value is true
        /// whatever the engine reports through the out parameters.
        /// </summary>
        public bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
        {
            RunningTasksCounter += 1;

            DaemonEngine.Initialization(WndHandle, out adminRequired, out rebootRequired);

            RunningTasksCounter -= 1;

            return true;
        }

        /// <summary>
        /// Any exception from starting the installer is traced and swallowed, and the finally block
        /// lowers the counter on both paths.
        /// </summary>
        public void InstallBusService()
        {
            try
            {
                RunningTasksCounter += 1;

                RegisterService();
            }
            catch (Exception exception)
            {
                App.TraceWrite(" got Expected exception in InstallBusService");
                App.TraceException(exception);
            }
            finally
            {
                RunningTasksCounter -= 1;
            }
        }

        /// <summary>
        /// Runs the installer that sits in the same folder as this assembly with "/service" and
        /// blocks until that process exits.
        /// </summary>
        private void RegisterService()
        {
            //Install bus service
            Process installProcess = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\JalraLiaBusServiceLite.exe",
                    Arguments = "/service",
                }
            };

            installProcess.Start();
            installProcess.WaitForExit();
        }

        /// <summary>
        /// Touches only extensions whose current association differs from Checked; for example,
        /// with two extensions where one already matches and the other's EnableFileAssociation
        /// returns 0, the list holds one false and the method returns false.
        /// </summary>
        public bool SetFileAssociations(List<UacHelper.SharedClasses.ImageExtensionBase> listImageExtensions)
        {
            RunningTasksCounter += 1;

            IFileAssociationManager fileAssociationManager = null;

            List<bool> result = new List<bool>();

            fileAssociationManager = DaemonEngine.GetFileAssociationManager();

            if (fileAssociationManager != null)
            {
                foreach (var imageExt in listImageExtensions)
                {
                    var currentState = fileAssociationManager.IsFileAssociated(imageExt.FileType);
                    var newState = Convert.ToInt32(imageExt.Checked);

                    if (currentState != newState)
                    {
                        result.Add(Convert.ToBoolean(fileAssociationManager.EnableFileAssociation(imageExt.FileType, newState)));
                    }
                }

                // The shell is notified after the loop, even when no extension changed.
                SHChangeNotify(0x8000000, 0, IntPtr.Zero, IntPtr.Zero);
            }

            RunningTasksCounter -= 1;

            // With no manager, or with nothing to change, the list is empty and All returns true.
            return result.All(item => item); // if any item is false then it's completely false
        }

        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        #endregion

        #region Flash Actions

        /// <summary>
        /// Returns 0 on success, 1 when the MBR could not be written and 2 when the MBR was written
        /// but replugging the volume failed. For example, if CreateMBR fails, the user agrees, and
        /// the retry fails too, result becomes 2 here and then 1 in the final else branch.
        /// </summary>
        public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, UInt64 diskSize)
        {
            int result = 0;

            IMediaManager mediaManager = null;

            RunningTasksCounter += 1;

            EnsureRunInUIThread(o =>
            {
                mediaManager = DaemonEngine.GetMediaManager();

                //First try to create mbr
                result = mediaManager.CreateMBR(physicalDeviceName, mbrType, diskSize);
            });

            // The user is asked only after a failed first attempt; declining keeps the nonzero
            // result, which ends as 1.
            if (result != 0
                && Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE))
            {
                App.TraceWrite("USB is in use trying to drop handles");

                //Drop handles if any open
                EnsureRunInUIThread(o =>
                {
                    if (mediaManager != null)
                    {
                        // Convert.ToSByte takes the drive letter's character code, for example 'E'
                        // gives 69; a character above 127 would throw OverflowException.
                        mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
                        result = mediaManager.CreateMBR(physicalDeviceName, mbrType, diskSize);
                    }
                });

                if (result != 0)
                {
                    result = 2;
                }
            }

            // Reached with 0 when the first attempt or the retry succeeded; the volume is then
            // replugged so the new layout is picked up.
            if (result == 0)
            {
                EnsureRunInUIThread(o =>
                {
                    // If no media manager was obtained, result stays 0 and the replug is skipped.
                    if (mediaManager != null)
                    {
                        result = mediaManager.RePlugVolume(driveLetter);
                    }

                    if (result != 0)
                    {
                        result = 2;
                    }
                });

                //This could happen if some process will request volume between mbr and partition creation
                if (result != 0
                && Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE))
                {
                    App.TraceWrite("USB is in use trying to drop handles");

                    //Drop handles if any open
                    EnsureRunInUIThread(o =>
                    {
                        if (mediaManager != null)
                        {
                            mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
                            result = mediaManager.RePlugVolume(driveLetter);
                        }
                    });

                    if (result != 0)
                    {
                        result = 2;
                    }
                }
            }
            else
            {
                result = 1;
            }

            RunningTasksCounter -= 1;

            return result;
        }

        /// <summary>
        /// Follows the same steps and result codes as CreateMBR: 1 when partition creation fails
        /// even after an optional retry, 2 when the later replug fails. isWindows is passed to the
        /// engine as 1 or 0.
        /// </summary>
        public int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme,
            string bootType, string fileSystem, UInt64 diskSize)
        {
            int result = 0;

            IMediaManager mediaManager = null;

            RunningTasksCounter += 1;

            EnsureRunInUIThread(o =>
            {
                mediaManager = DaemonEngine.GetMediaManager();
                result = mediaManager.CreatePartition(physicalDeviceName, driveLetter, label, Convert.ToInt32(isWindows),
                    partitionScheme,
                    bootType, fileSystem, diskSize);
            });

            if (result != 0
                && Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE))
            {
                App.TraceWrite("USB is in use trying to drop handles");

                //Drop handles if any open
                EnsureRunInUIThread(o =>
                {
                    if (mediaManager != null)
                    {
                        mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
                        result = mediaManager.CreatePartition(physicalDeviceName, driveLetter, label,
                            Convert.ToInt32(isWindows),
                            partitionScheme,
                            bootType, fileSystem, diskSize);
                    }
                });

                if (result != 0)
                {
                    result = 2;
                }
            }

            if (result == 0)
            {
                EnsureRunInUIThread(o =>
                {
                    if (mediaManager != null)
                    {
                        result = mediaManager.RePlugVolume(driveLetter);
                    }

                    if (result != 0)
                    {
                        result = 2;
                    }
                });

                //This could happen if some process will request volume between partition creation and replug volume
                if (result != 0
                && Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE))
                {
                    App.TraceWrite("USB is in use trying to drop handles");

                    //Drop handles if any open
                    EnsureRunInUIThread(o =>
                    {
                        if (mediaManager != null)
                        {
                            mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
                            result = mediaManager.RePlugVolume(driveLetter);
                        }
                    });

                    if (result != 0)
                    {
                        result = 2;
                    }
                }
            }
            else
            {
                result = 1;
            }

            RunningTasksCounter -= 1;

            return result;
        }

        /// <summary>
        /// Passes the engine's result straight back to the caller, with no retry.
        /// </summary>
        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            int result = 0;

            RunningTasksCounter += 1;

            EnsureRunInUIThread(o =>
            {
                IMediaManager mediaManager = DaemonEngine.GetMediaManager();
                result = mediaManager.SetMarkerOfBootablePartition(driveLetter);
            });

            RunningTasksCounter -= 1;

            return result;
        }
        #endregion

        #region Format

        /// <summary>
        /// Public entry for Format, which waits until the native format has finished before
        /// returning.
        /// </summary>
        public WriteFlashResult FormatDrive(string driveLetter, string fsType, string label,
            int quickFormat, int clusterSize)
        {
            return Format(driveLetter, fsType, label, quickFormat, clusterSize);
        }

        /// <summary>
        /// Runs the native format and blocks until formatCallBack signals autoEvent; a
        /// VOLUME_IN_USE report that the user confirms leads to one dismount and one more format.
        /// The result comes from _writeFlashResult as the callback left it.
        /// </summary>
        private WriteFlashResult Format(string driveLetter, string fsType, string label,
         int quickFormat, int clusterSize)
        {
            App.TraceWrite("Starting USB Flash Formatting");

            RunningTasksCounter += 1;

            App.TraceWrite("FileSystemType: " + fsType);
            App.TraceWrite("Label: " + label);
            App.TraceWrite("Cluster Size: " + clusterSize + " 0 - means default cluster size");

            // Clears any signal left from an earlier format so WaitOne waits for this run's
            // callback.
            autoEvent.Reset();

            _writeFlashResult = WriteFlashResult.Succes;

            // The delegate is held in a local so the same instance serves both FormatEx calls and
            // stays referenced while this method waits.
            FormatCallBackDelegate callBackDelegate = formatCallBack;
            // The media flag follows DriveInfo: removable drives get FMIFS_REMOVEABLEDISK, every
            // other drive type gets FMIFS_HARDDISK.
            FormatEx(driveLetter, (new DriveInfo(driveLetter).DriveType == DriveType.Removable) ? FMIFS_REMOVEABLEDISK : FMIFS_HARDDISK,
                fsType, label, quickFormat, clusterSize, callBackDelegate);

            autoEvent.WaitOne();

            if (_writeFlashResult == WriteFlashResult.Failed_VOLUME_IN_USE &&
                Callback.AskUserConfirmation(_writeFlashResult))
            {
                App.TraceWrite("USB is in use trying to drop handles");

                EnsureRunInUIThread(o =>
                {
                    DaemonEngine.GetMediaManager().DismountFS(Convert.ToSByte(driveLetter[0]));
                });

                // Reset before the retry, so the earlier VOLUME_IN_USE is not returned if the
                // second format succeeds.
                _writeFlashResult = WriteFlashResult.Succes;

                FormatEx(driveLetter,
                    (new DriveInfo(driveLetter).DriveType == DriveType.Removable) ? FMIFS_REMOVEABLEDISK : FMIFS_HARDDISK,
                    fsType, label, quickFormat, clusterSize, callBackDelegate);

                autoEvent.WaitOne();
            }

            RunningTasksCounter -= 1;

            return _writeFlashResult;
        }

        /// <summary>
        /// Command codes the native format passes to formatCallBack; formatCallBack acts on a few
        /// of them and ignores the rest.
        /// </summary>
        private enum CallbackCommand : int
        {
            PROGRESS = 0x00000000,
            DONE_WITH_STRUCTURE = 0x00000001,
            UNKNOWN2 = 0x00000002,
            INCOMPATIBLE_FILE_SYSTEM = 0x00000003,
            UNKNOWN4 = 0x00000004,
            UNKNOWN5 = 0x00000005,
            ACCESS_DENIED = 0x00000006,
            MEDIA_WRITE_PROTECTED = 0x00000007,
            VOLUME_IN_USE = 0x00000008,
            CANT_QUICK_FORMAT = 0x00000009,
            UNKNOWNA = 0x0000000a,
            DONE = 0x0000000b,
            BAD_LABEL = 0x0000000c,
            UNKNOWND = 0x0000000d,
            OUTPUT = 0x0000000e,
            STRUCTURE_PROGRESS = 0x0000000f,
            CLUSTER_SIZE_TOO_SMALL = 0x00000010,
            CLUSTER_SIZE_TOO_BIG = 0x00000011,
            VOLUME_TOO_SMALL = 0x00000012,
            VOLUME_TOO_BIG = 0x00000013,
            NO_MEDIA_IN_DRIVE = 0x00000014,
            UNKNOWN15 = 0x00000015,
            UNKNOWN16 = 0x00000016,
            UNKNOWN17 = 0x00000017,
            UNKNOWN18 = 0x00000018,
            CHECKDISK_PROGRESS = 0x00000019,
            UNKNOWN1A = 0x0000001a,
            UNKNOWN1B = 0x0000001b,
            UNKNOWN1C = 0x0000001c,
            UNKNOWN1D = 0x0000001d,
            UNKNOWN1E = 0x0000001e,
            UNKNOWN1F = 0x0000001f,
            READ_ONLY_MODE = 0x00000020,
        }

        /// <summary>
        /// Signature the native format uses to call back; changing it would break the marshalling
        /// in FormatEx.
        /// </summary>
        private delegate Int32 FormatCallBackDelegate(CallbackCommand callBackCommand, Int32 subActionCommand, IntPtr action);

        /// <summary>
        /// DONE signals without touching the result, so Succes from Format stays. VOLUME_IN_USE and
        /// ACCESS_DENIED get results of their own, the listed failures all map to Failed, and
        /// progress and other commands are only traced. It returns 1 for every command.
        /// </summary>
        private Int32 formatCallBack(CallbackCommand callBackCommand, Int32 subActionCommand, IntPtr action)
        {
            App.TraceWrite("FormatCallbackCommand: " + callBackCommand.ToString());

            switch (callBackCommand)
            {
                case CallbackCommand.DONE:
                    autoEvent.Set();
                    break;
                case CallbackCommand.VOLUME_IN_USE:
                    _writeFlashResult = WriteFlashResult.Failed_VOLUME_IN_USE;
                    autoEvent.Set();
                    break;
                case CallbackCommand.ACCESS_DENIED:
                    _writeFlashResult = WriteFlashResult.Failed_ACCESS_DENIED;
                    autoEvent.Set();
                    break;
                case CallbackCommand.INCOMPATIBLE_FILE_SYSTEM:
                case CallbackCommand.MEDIA_WRITE_PROTECTED:
                case CallbackCommand.CANT_QUICK_FORMAT:
                case CallbackCommand.BAD_LABEL:
                case CallbackCommand.CLUSTER_SIZE_TOO_SMALL:
                case CallbackCommand.CLUSTER_SIZE_TOO_BIG:
                case CallbackCommand.VOLUME_TOO_SMALL:
                case CallbackCommand.VOLUME_TOO_BIG:
                case CallbackCommand.NO_MEDIA_IN_DRIVE:
                case CallbackCommand.READ_ONLY_MODE:
                    _writeFlashResult = WriteFlashResult.Failed;
                    autoEvent.Set();
                    break;
                default:
                    break;
            }

            return 1;
        }

        [DllImport("fmifs.dll", CharSet = CharSet.Auto)]
        private static extern void FormatEx(string driveLetter, Int32 mediaFlag, string fsType, string label,
            Int32 quickFormat, Int32 clusterSize, FormatCallBackDelegate callBackDelegate);

        #endregion

        #region CreateBootableFlash

        /// <summary>
        /// The explicitly set callback wins; otherwise the duplex channel of the current WCF
        /// operation is used, which exists only while a service operation is running.
        /// </summary>
        public IWriteUsbProgressCallback Callback
        {
            get
            {
                return _callback ?? OperationContext.Current.GetCallbackChannel<IWriteUsbProgressCallback>();
            }
            set { _callback = value; }
        }

        /// <summary>
        /// The counter is raised here and lowered only when the engine calls OnFinish on the
        /// progress object. The method returns true right after handing the job to the engine, and
        /// the async flag is passed through unchanged.
        /// </summary>
        public bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int async)
        {
            App.TraceWrite("Starting bootable flash creation");
            App.TraceWrite("Image path: " + imagePath);
            App.TraceWrite("USB Device letter: " + drive);

            RunningTasksCounter ++;

            var usbFlashBuilder = DaemonEngine.GetMediaManager();

            // Kept in a static field, so the progress object stays referenced after this per-call
            // instance ends, until the next bootable-flash call replaces it.
            _usbWritingProgress = new UsbWritingProgress(Callback);

            usbFlashBuilder.CreateBootableFlash(imagePath, drive, password, os, _usbWritingProgress, _usbWritingProgress, async);

            return true;
        }

        /// <summary>
        /// Shared by all instances; each CreateBootableFlash call overwrites it.
        /// </summary>
        private static UsbWritingProgress _usbWritingProgress;

        /// <summary>
        /// Adapter that the engine uses both as log handler and as progress sink; it forwards
        /// messages, progress and cancel queries to the client callback.
        /// </summary>
        public class UsbWritingProgress : IMediaProcessLogHandler, IProgressEvents
        {
            public UsbWritingProgress(IWriteUsbProgressCallback callback)
            {
                Callback = callback;
            }

            public IWriteUsbProgressCallback Callback { get; set; }

            /// <summary>
            /// Asks the client whether the user cancelled, under a lock so concurrent queries reach
            /// the client one at a time; without a callback it reports 0.
            /// </summary>
            public int IsCanceling
            {
                get
                {
                    lock (_isCancelLock)
                    {
                        var isCanceled = 0;

                        if (Callback != null)
                        {
                            isCanceled = Callback.GetIsCanceled();
                        }
                        return isCanceled;
                    }
                }
            }

            readonly object _isCancelLock = new object();

            public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
            {
                Callback.OnBurnMessage(Message, MessageType);
            }

            public void OnSetProgress(double nPercent)
            {
                Callback.OnSetProgress(nPercent);
            }

            public void GetIsCanceled(out int pbIsCanceled)
            {
                pbIsCanceled = IsCanceling;
            }

            /// <summary>
            /// The counter is lowered after the client has been told, which balances the increment
            /// in CreateBootableFlash.
            /// </summary>
            public void OnFinish(Int32 hrResult)
            {
                Callback.OnFinish(hrResult);
                
                RunningTasksCounter--;
            }

            #region IProgressEvents

            /// <summary>
            /// The client always sees a single stage, whatever stage count the engine reports.
            /// </summary>
            public void SetMaxStages(Int32 nMaxStages)
            {
                Callback.SetMaxStages(1);
            }

            public void SetCurrentStage(Int32 nStage)
            {
                Callback.SetCurrentStage(1);
            }

            /// <summary>
            /// Reports one stage back to the engine, in step with what the client is told.
            /// </summary>
            public void GetMaxStages(out int pnMaxStages)
            {
                pnMaxStages = 1;
            }

            public void GetCurrentStage(out int pnStage)
            {
                pnStage = 1;
            }

            public void OnProgress(Int64 nCurrentSector, Int64 nTotalPos)
            {
                Callback.OnProgress(nCurrentSector, nTotalPos);
            }

            public void OnCheckCancel(out int pvbIsCancel)
            {
                pvbIsCancel = IsCanceling;
            }

            public void OnSetLogEvent(string bsLogEvent)
            {
                Callback.OnSetLogEvent(bsLogEvent);
            }

            /// <summary>
            /// Buffer status is dropped and not forwarded to the client.
            /// </summary>
            public void OnSetBuferStatus(Int32 nPercent)
            {
            }

            public void OnMessageBox(string Message, Int32 MessageType)
            {
            }

            /// <summary>
            /// Answers every edit prompt with empty text and bRet 0, without asking the client.
            /// </summary>
            public void OnMessageEdit(string Caption, string Label, out string Text, Int32 TextSize, string ImageFile,
                Int32 IsPassword, out Int32 bRet)
            {
                bRet = 0;
                Text = "";
            }

            #endregion
        }

        #endregion

        #region Mount Point Manager

        /// <summary>
        /// Any failure, including the exception that pDeleteMountPoint throws for a Win32 error,
        /// becomes Failed and is not rethrown.
        /// </summary>
        public GenericUacOperationResult DeleteMountPoint(string mountPoint)
        {
            GenericUacOperationResult result = GenericUacOperationResult.Succes;

            try
            {
                pDeleteMountPoint(mountPoint);
            }
            catch (Exception)
            {
                result = GenericUacOperationResult.Failed;
            }

            return result;
        }

        public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
        {
            GenericUacOperationResult result = GenericUacOperationResult.Succes;

            try
            {
                pAddMountPoint(volumeName, mountPoint);
            }
            catch (Exception)
            {
                result = GenericUacOperationResult.Failed;
            }

            return result;
        }

        //Deletes the volume mount point from the local file system. When the folder no longer contains volume mount points, you can remove the folder by using the RemoveDirectory function.
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeleteVolumeMountPoint(string lpszVolumeMountPoint);
        /// <summary>
        /// A false return is turned into an exception built from the thread's last Win32 error,
        /// which DeleteMountPoint catches.
        /// </summary>
        private void pDeleteMountPoint(string mountPoint)
            
        {
            if (!DeleteVolumeMountPoint(mountPoint))
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetVolumeNameForVolumeMountPoint(
            string lpszVolumeMountPoint,
            [Out] StringBuilder lpszVolumeName,
            uint cchBufferLength);

        //Associates a volume with a drive letter or a directory on another volume.
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetVolumeMountPoint(string lpszVolumeMountPoint, string lpszVolumeName);

        /// <summary>
        /// Ensures the path ends in a backslash, for example "D:\Mount" becomes "D:\Mount\"; an
        /// empty string gives LastOrDefault '\0' and becomes "\". A Win32 failure is thrown as an
        /// exception, which AddMountPoint turns into Failed.
        /// </summary>
        private void pAddMountPoint(string volumeName, string mountPoint)
        {
            //Trim to add the slash at the end
            if (mountPoint.LastOrDefault() != '\\')
            {
                mountPoint = mountPoint + "\\";
            }

            if (!SetVolumeMountPoint(mountPoint, volumeName))
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        #endregion

        /// <summary>
        /// Send runs the action synchronously, so when this returns the values the lambda assigned
        /// are ready to read; the optional state is passed to the action unchanged.
        /// </summary>
        private void EnsureRunInUIThread(SendOrPostCallback action, object stateParameter = null)
        {
            //For WCF Operation only
            if (SynchronizationContext != null)
            {
                SynchronizationContext.Send(action, stateParameter);
            }
            //For debug OK
            else
            {
                action.Invoke(stateParameter);
            }
        }
    }
}
