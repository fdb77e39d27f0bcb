using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// The bus service (BaseDSServiceApp.dsBusService): iSCSI discovery and sessions, hard disk images, and the
    /// device and backup managers.
    /// </summary>
    [ComImport, Guid("F22AA623-B788-400B-89C7-AA557EC9F8C6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDSBusService
    {
        IDSDeviceManager DeviceManager
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        IDSBackupManager BackupManager
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DiscoverTargets([In, MarshalAs(UnmanagedType.BStr)] string bsPortal, [In] int nPort,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncDiscoverTargetsResultHandler pResultHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ReportLuns([In] TiSCSIConnectionParams connectionParams,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncReportLunsResultHandler pResultHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetSessionsCount();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        TiSCSISessionInfo GetSessionInfo([In] int nIndex);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveSession([In, MarshalAs(UnmanagedType.BStr)] string bsSessionId, [In] int bUnmountDevices,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CreateHDDImage([In] TCreateHDDImage imageParams, [In] int nFlags,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);
    }

    /// <summary>
    /// The virtual devices of the bus service (dsBusService.DeviceManager, also held as BaseDSServiceApp.deviceManager).
    /// </summary>
    [ComImport, Guid("97A87F6E-25E5-4F97-B5D9-A4BE69E7513D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDSDeviceManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Mount([In, MarshalAs(UnmanagedType.BStr)] string bsImagePath, [In, MarshalAs(UnmanagedType.BStr)] string bsPassword,
            [In] int nFlags, [In] TDeviceEmulationType emulationType,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler, [In, MarshalAs(UnmanagedType.BStr)] string bsParams);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MountTarget([In] TiSCSIConnectionParams connectionParams, [In, MarshalAs(UnmanagedType.BStr)] string bsLunNames,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MountRAM([In] int nSizeMB, [In] EHDDFSType fsType, [In, MarshalAs(UnmanagedType.BStr)] string bsParams,
            [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CreateWritebleODDDevice([In, MarshalAs(UnmanagedType.BStr)] string bsImagePath, [In, MarshalAs(UnmanagedType.BStr)] string bsPassword,
            [In] int nFlags, [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler,
            [In] EWritebleDiscType discType, [In, MarshalAs(UnmanagedType.BStr)] string bsParams);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RefreshDevicesInfo();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Unmount([In, MarshalAs(UnmanagedType.BStr)] string bsDeviceId, [In, MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        int DevicesCount
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetDevice([In] int nIndex, out TDevice device);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetDeviceParameters([In, MarshalAs(UnmanagedType.BStr)] string bsDeviceId, [In] TDeviceParameters parameters);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddEventHandler([In, MarshalAs(UnmanagedType.Interface)] IDSDeviceManagerEvents pEventHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IDSDeviceManagerEvents pEventHandler);
    }

    /// <summary>
    /// Callback the device manager reports changes of its devices to.
    /// </summary>
    [ComImport, Guid("FA79C596-F905-4A35-9ADE-76E0AD215197"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDSDeviceManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDevicesChanged();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnImageMountStateChanged([In, MarshalAs(UnmanagedType.BStr)] string bsImagePath);
    }

    /// <summary>
    /// The file-transfer service's network devices (BaseDSServiceApp.networkDeviceManager). Requests are answered
    /// through the IDSNetworkDeviceManagerEvents handlers added to it.
    /// </summary>
    [ComImport, Guid("91F10A54-F075-4DAD-8F07-7867632A8624"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDSNetworkDeviceManager
    {
        EFTServiceStatus ServiceStatus
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        EFTServiceStatus Start([In] int nFlags);

        int DeviceCount
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        int DefaultPort
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        TNetworkDevice GetDeviceByIdx([In] int nIndex);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        TNetworkDevice GetDeviceById([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetParameters(out TFTParameters parameters);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StartDiscovery();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DiscoverDevice([In, MarshalAs(UnmanagedType.BStr)] string bsIp, [In] int nPort);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RefreshDevices();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RequestCategories([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void FinishBrowse([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CancelFilesRemove([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SubscribeToProgress([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsMap);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UnSubscribeFromProgress([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsMap);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddToThumbnailQueue([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsMap);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveFromThumbnailQueue([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsMap);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveFromPreviewQueue([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsMap);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CancelTask([In] TTaskIdent taskIdent);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CancelBackupTask([In] TBackupTaskBaseInfo taskInfo);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ResendTask([In] int nTaskId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CancelResend([In] int nTaskId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UpdateAuthDevice([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] int nBrowseLevel, [In] int nTransferLevel);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StopBrowsingMe([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetBackupTasks();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RequestBackupCategories([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RequestFolders([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsPath,
            [In, MarshalAs(UnmanagedType.BStr)] string bsCategoryRoot);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void FinishBackupTaskCreation([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetParameters([In] TFTParameters parameters);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UpdateDevice([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsName, [In] int bIsFavorite);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveDevice([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RequestContent([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsPath);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int SendFiles([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsPathsMap, [In, MarshalAs(UnmanagedType.BStr)] string bsTargetPath);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int DownloadFiles([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsPathsMap, [In, MarshalAs(UnmanagedType.BStr)] string bsToFolder);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveFiles([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsPathsMap);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RenameFile([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsPath, [In, MarshalAs(UnmanagedType.BStr)] string bsNewName);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MakeDir([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsParentPath, [In, MarshalAs(UnmanagedType.BStr)] string bsName);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddEventHandler([In, MarshalAs(UnmanagedType.Interface)] IDSNetworkDeviceManagerEvents pEventHandler);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IDSNetworkDeviceManagerEvents pEventHandler);
    }

    /// <summary>
    /// Callback the network device manager answers its requests through (the framework's file-transfer helper
    /// implements it and passes each call on to its listeners). BOOL arguments are ints, zero meaning false.
    /// </summary>
    [ComImport, Guid("2903F73E-6CC7-47A3-9347-975819E97B16"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDSNetworkDeviceManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDeviceFound([In] TNetworkDevice device);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDeviceAdded([In] TNetworkDevice device);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDeviceNotFound([In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDeviceRemoved([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDeviceUpdated([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsName,
            [In] int bIsFavorite, [In] int bIsOnline);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnCategoriesRequestStarted([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnCategoryFound([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] TFSCategory category);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnCategoriesRequestFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsDevName,
            [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnThumbnailGot([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsForFileUri,
            [In, MarshalAs(UnmanagedType.BStr)] string bsThumbnailPath, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFileSubscribedToProgress([In] TTaskIdent taskIdent, [In, MarshalAs(UnmanagedType.BStr)] string bsFileUri, [In] int nPercent);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSendingTaskFinished([In] TTaskIdent taskIdent, [In] int nError, [In] int bRepeat, [In] int bIsInitiator);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnAuthDeviceUpdated([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsName,
            [In] int nBrowseLevel, [In] int nTransferLevel);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnBackupCategoriesGot([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] TFTCategoriesList categories, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRequestFoldersStarted([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRequestFoldersFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] TFSList folders, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnBackupTaskCreationFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRequestContentStarted([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRequestContentFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] TFSList list, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRemoveFilesStarted([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFileRemoved([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] int nError, [In, MarshalAs(UnmanagedType.BStr)] string bsPath);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRemoveFilesFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnMkDirStarted([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnMkDirFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsParentPath, [In] TFSItem newItem, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRenameFileStarted([In, MarshalAs(UnmanagedType.BStr)] string bsDevId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRenameFileFinished([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsOldPath, [In] TFSItem newItem, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSendingTaskStarted([In] TTaskIdent taskIdent, [In, MarshalAs(UnmanagedType.BStr)] string bsDevName, [In] int nFilesCount);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFileSendingFinished([In] TTaskIdent taskIdent, [In] int nError, [In] int nWarning, [In] TFSItem oldItem, [In] TFSItem newItem);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDownloadTaskStarted([In] TTaskIdent taskIdent, [In, MarshalAs(UnmanagedType.BStr)] string bsDevName);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFileReceivingFinished([In] TTaskIdent taskIdent, [In] int nError, [In] int nWarning, [In, MarshalAs(UnmanagedType.BStr)] string bsSavedToPath, [In, MarshalAs(UnmanagedType.BStr)] string bsFormattedPath);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDownloadTaskFinished([In] TTaskIdent taskIdent, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFinishedBrowsingSmb([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnAddProgressPlaceholders([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In] TPlaceholdersList list, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnReceivingTaskFinished([In] TTaskIdent taskIdent, [In] int nError);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnAuthDeviceAdded([In, MarshalAs(UnmanagedType.BStr)] string bsDevId, [In, MarshalAs(UnmanagedType.BStr)] string bsName,
            [In] int nBrowseLevel, [In] int nTransferLevel);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSendingTaskProgress([In] TTaskIdent taskIdent, [In] TTaskProgressInfo progress);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnReceivingTaskProgress([In] TTaskIdent taskIdent, [In] TTaskProgressInfo progress);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFileSendingUpdateProgress([In] TTaskIdent taskIdent, [In, MarshalAs(UnmanagedType.BStr)] string bsFormattedPath, [In] int nPercent);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnFileReceivingUpdateProgress([In] TTaskIdent taskIdent, [In, MarshalAs(UnmanagedType.BStr)] string bsFormattedPath, [In] int nPercent);
    }
}
