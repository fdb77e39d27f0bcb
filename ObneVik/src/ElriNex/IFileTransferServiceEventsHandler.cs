/*
 * A COM callback with one member, which receives an EFTServiceStatus value passed in by value.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [ComImport, Guid("89C69D6C-973B-4885-91E6-41D9687EB874")]
    public interface IFileTransferServiceEventsHandler
    {
        //HRESULT OnServiceStateChanged(EFTServiceStatus status);
        [DispId(1610743808)]
        void OnServiceStateChanged([In] EFTServiceStatus status);
    }
}
