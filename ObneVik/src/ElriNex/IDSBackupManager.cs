/*
 * Declares the COM interface for backup tasks, which are keyed by GUID strings. It reads the task
 * count, and a task's TBackupTaskParameters by index or by GUID. It creates, changes, starts,
 * enables, disables and removes tasks, one at a time or all at once, and it adds and removes event
 * handlers. Each call that creates, changes, starts, enables, disables or removes tasks also takes
 * an IDSAsyncResultHandler. The members return void or a value instead of an HRESULT, so the
 * runtime turns a failing HRESULT into an exception.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// A ComImport interface with no InterfaceType attribute is treated as dual, so calls go
    /// through vtable slots in declaration order; DispId values serve only late binding, and
    /// moving, adding or removing a member shifts every later slot.
    /// </summary>
    [ComImport, Guid("B79717BE-29C9-43F6-90D5-EB0D8BDB0456")]
    public interface IDSBackupManager
    {
        //STDMETHOD(get_TasksCount)(unsigned int *pTasksCount);
        [DispId(1610743808)]
        int TasksCount { [DispId(1610743808)] get; }

        //STDMETHOD(GetTaskParameters)(unsigned int nTaskIdx, TBackupTaskParameters* pTaskParameters);
        [DispId(1610743810)]
        void GetTaskParameters([In] int nTaskIdx, out TBackupTaskParameters pTaskParameters);

        //STDMETHOD(GetTaskParametersByGuid)(BSTR bsGuid, TBackupTaskParameters* pTaskParameters);
        [DispId(1610743811)]
        void GetTaskParametersByGuid([In, MarshalAs(UnmanagedType.BStr)] string bsGuid, out TBackupTaskParameters pTaskParameters);

        //STDMETHOD(SetTaskParameters)(BSTR bsGuid, TSetBackupTaskParameters taskParameters, IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743812)]
        void SetTaskParameters([In, MarshalAs(UnmanagedType.BStr)] string bsGuid,
            [In] TSetBackupTaskParameters taskParameters,
            [MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //STDMETHOD(CreateTask)(TSetBackupTaskParameters taskParameters, unsigned int dwProcessId, IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743813)]
        void CreateTask([In] TSetBackupTaskParameters taskParameters,
            uint dwProcessId,
            [MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //STDMETHOD(StartTask)(BSTR bsGuid, IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743814)]
        void StartTask([In, MarshalAs(UnmanagedType.BStr)] string bsGuid, [MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);
                
        //HRESULT EnableTask(BSTR bsGuid, IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743815)]
        void EnableTask([In, MarshalAs(UnmanagedType.BStr)] string bsGuid, [MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //HRESULT DisableTask(BSTR bsGuid, IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743816)]
        void DisableTask([In, MarshalAs(UnmanagedType.BStr)] string bsGuid, [MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //HRESULT RemoveTask(BSTR bsGuid, IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743817)]
        void RemoveTask([In, MarshalAs(UnmanagedType.BStr)] string bsGuid, [MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //HRESULT EnableAll(IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743818)]
        void EnableAll([MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //HRESULT DisableAll(IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743819)]
        void DisableAll([MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //HRESULT RemoveAll(IDSAsyncResultHandler* pResultHandler);
        [DispId(1610743820)]
        void RemoveAll([MarshalAs(UnmanagedType.Interface)] IDSAsyncResultHandler pResultHandler);

        //HRESULT AddEventHandler(IDSBackupManagerEvents* pEventHandler);
        [DispId(1610743822)]
        void AddEventHandler([In, MarshalAs(UnmanagedType.Interface)] IDSBackupManagerEvents pEventHandler);

        //HRESULT RemoveEventHandler(IDSBackupManagerEvents* pEventHandler);
        [DispId(1610743823)]
        void RemoveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IDSBackupManagerEvents pEventHandler);
    }
}
