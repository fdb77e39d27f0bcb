/*
 * Defines the WCF contracts shared by the client and the elevated helper. They are the result
 * enums, the admin operation contract served over the pipe, and the callback contract the helper
 * uses to report progress back. A session is required because callbacks travel back over that
 * session's channel.
 */
using System.Collections.Generic;
using System.ServiceModel;
using EngineLib;

namespace DTUltraHelper.SharedClasses
{
    /// <summary>
    /// Outcome of a format or flash write; a value is also passed to AskUserConfirmation as the
    /// stage being confirmed.
    /// </summary>
    public enum WriteFlashResult
    {
        Succes,
        Failed,
        Failed_VOLUME_IN_USE,
        Failed_ACCESS_DENIED,
        Failed_UAC_REQUEST_DENIED
    }

    public enum GenericUacOperationResult
    {
        Succes,
        Failed,
        FailedUacRequestDenied
    }

    /// <summary>
    /// SessionMode.Required together with a callback contract means the binding must support duplex
    /// sessions, which the named-pipe binding does.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required,
        CallbackContract = typeof(IWriteUsbProgressCallback))]
    public interface IAdminRequiredOperations
    {
        [OperationContract]
        bool Ping();

        [OperationContract]
        void SendShutdownCommand();

        [OperationContract]
        bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions);

        [OperationContract]
        bool Initialization(nint WndHandle, out int adminRequired, out int rebootRequired);

        [OperationContract]
        int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize);

        [OperationContract]
        int SetMarkerOfBootablePartition(string driveLetter);

        [OperationContract]
        WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize);

        [OperationContract]
        bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int async);

        [OperationContract]
        GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint);

        [OperationContract]
        GenericUacOperationResult DeleteMountPoint(string mountPoint);

        [OperationContract]
        void InstallBusService();
    }

    /// <summary>
    /// Most members are one-way, so the helper does not wait for the client while it sends
    /// progress.
    /// </summary>
    public interface IWriteUsbProgressCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType);

        [OperationContract(IsOneWay = true)]
        void OnSetProgress(double nPercent);

        [OperationContract(IsOneWay = true)]
        void OnFinish(int hrResult);

        [OperationContract(IsOneWay = true)]
        void OnProgress(long nCurrentSector, long nTotalPos);

        [OperationContract(IsOneWay = true)]
        void OnSetLogEvent(string bsLogEvent);

        /// <summary>
        /// Two-way, so the helper waits for the client's reply when it polls for cancellation.
        /// </summary>
        [OperationContract]
        int GetIsCanceled();

        [OperationContract(IsOneWay = true)]
        void SetMaxStages(int nMaxStages);

        [OperationContract(IsOneWay = true)]
        void SetCurrentStage(int nStage);

        /// <summary>
        /// Also two-way: the helper blocks until the client answers.
        /// </summary>
        [OperationContract]
        bool AskUserConfirmation(WriteFlashResult processStage);
    }
}
