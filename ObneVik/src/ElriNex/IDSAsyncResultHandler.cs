/*
 * A pair of COM callbacks: OnActionProcess passes a percentage and returns a cancel flag through
 * an out int, where nonzero means true as with a Win32 BOOL, and OnActionFinished passes the final
 * error code.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [ComImport, Guid("0895902C-131B-4AA1-98B4-2A5B1CEA3EA6")]
    public interface IDSAsyncResultHandler
    {
        //HRESULT OnActionProcess(DWORD nPercent, BOOL* pbIsCanceled);
        [DispId(1610743808)]
        void OnActionProcess([In] int nPercent, out int pbIsCanceled);

        //HRESULT OnActionFinished(DWORD nErrorCode);
        [DispId(1610743809)]
        void OnActionFinished([In] int nErrorCode);
    }
}
