/*
 * Declares a COM callback with one member that delivers an error code and an IDSiSCSITargetLuns
 * list, in which each item carries a LUN string, a device type and vendor, model and revision
 * strings.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [ComImport, Guid("D5A1F5A5-1C8B-4C4E-9E43-22C8B7FB84F0")]
    public interface IDSAsyncReportLunsResultHandler
    {
        //HRESULT OnReportLunsFinished(DWORD nErrorCode,
        //		IDSiSCSITargetLuns* ppLuns);
        [DispId(1610743808)]
        void OnReportLunsFinished([In] int nErrorCode, [In, MarshalAs(UnmanagedType.Interface)] IDSiSCSITargetLuns ppLuns);
    }
}
