/*
 * Declares the WCF contracts that a client uses to ask this elevated helper process for disk,
 * drive and file-association work, and the result codes those calls return.
 * IAdminRequiredOperations is the service side, and every client connection to it is a session.
 * While a call runs, the service can report messages, progress and stages back through
 * IWriteUsbProgressCallback. Through the same callback it can also ask the client whether to
 * cancel or to go on.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EngineLib;

namespace UacHelper.SharedClasses
{
    /// <summary>
    /// Naming a callback contract makes the contract duplex, and SessionMode.Required rejects
    /// bindings that cannot keep a session. The service can therefore reach the same client's
    /// callback for the life of its connection.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IWriteUsbProgressCallback), SessionMode = SessionMode.Required)]
    public interface IAdminRequiredOperations
    {
        [OperationContract]
        bool Ping();

        [OperationContract]
        void SendShutdownCommand();

        /// <summary>
        /// The out parameters travel back inside the reply message, so the caller receives
        /// adminRequired and rebootRequired together with the bool result.
        /// </summary>
        [OperationContract]
        bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired); 

        [OperationContract]
        void InstallBusService(); 

        [OperationContract]
        bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions);

        [OperationContract]
        int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, UInt64 diskSize);

        [OperationContract]
        int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme,
            string bootType, string fileSystem, UInt64 diskSize);

        [OperationContract]
        int SetMarkerOfBootablePartition(string driveLetter);

        // <summary>
        // Format selected drive
        // </summary>
        // <param name="driveLetter">Drive Letter</param>
        // <param name="fsType">File System Type</param>
        // <param name="label">Volume Label</param>
        // <param name="quickFormat">If TRUE performs quick format</param>
        // <param name="clusterSize">Specifies the allocation unit size to use when formatting the volume.
        // If this parameter is 0, an appropriate allocation unit size is chosen based on the size of the volume.</param>
        [OperationContract]
        WriteFlashResult FormatDrive(string driveLetter, String fsType, String label, int quickFormat, int clusterSize);

        // <summary>
        // Create Bootable Flash
        // </summary>
        // <param name="imagePath">Image path</param>
        // <param name="drive">USB drive letter</param>
        // <param name="os">Bootable system type</param>
        [OperationContract]
        bool CreateBootableFlash(String imagePath, String drive, String password, BootableImageOS os, int async);

        [OperationContract]
        GenericUacOperationResult DeleteMountPoint(string mountPoint);

        [OperationContract]
        GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint);
    }

    /// <summary>
    /// None of these operations is marked one-way, so they are request-reply. A service call that
    /// invokes GetIsCanceled or AskUserConfirmation waits for the client's answer before it
    /// continues.
    /// </summary>
    [ServiceContract]
    public interface IWriteUsbProgressCallback
    {
        [OperationContract]
        void OnBurnMessage(String Message, TMediaProcessLogMessageType MessageType);

        [OperationContract]
        void OnSetProgress(double nPercent);

        [OperationContract]
        int GetIsCanceled();

        [OperationContract]
        void OnFinish(Int32 hrResult);

        [OperationContract]
        void SetMaxStages(Int32 nMaxStages);

        [OperationContract]
        void SetCurrentStage(Int32 nStage);

        [OperationContract]
        void OnProgress(Int64 nCurrentSector, Int64 nTotalPos);

        [OperationContract]
        void OnSetLogEvent(string bsLogEvent);

        [OperationContract]
        bool AskUserConfirmation(WriteFlashResult writingResult);
    }

    /// <summary>
    /// The unaliased members count up from zero in order, from Failed_VOLUME_IN_USE = 0 to
    /// FlashWriteDiskError = 7. The three FlashWrite aliases reuse those values: FlashWriteSuccess
    /// is 3, FlashWriteError is 2 and FlashWriteAccessDenied is 1. Because aliases share a value,
    /// ToString on 3 may print either name.
    /// </summary>
    public enum WriteFlashResult
    {
        Failed_VOLUME_IN_USE,
        Failed_ACCESS_DENIED,
        Failed,
        Succes,
        NotFormated,
        CommmunicationError,
        FlashWriteNotEnoughSpace,
        FlashWriteDiskError,
        FlashWriteSuccess = Succes,
        FlashWriteError = Failed,
        FlashWriteAccessDenied = Failed_ACCESS_DENIED
    }

    /// <summary>
    /// Failed is 0, so a default or uninitialised result reads as Failed (and ErrorOccured), while
    /// OK and Succes are both 1.
    /// </summary>
    public enum GenericUacOperationResult
    {
        Failed,
        Succes,
        OK = Succes,
        ErrorOccured = Failed
    }
}
