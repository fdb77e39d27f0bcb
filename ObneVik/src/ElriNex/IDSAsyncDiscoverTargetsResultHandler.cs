/*
 * Declares a COM callback with one member that delivers a DWORD error code and an
 * IDSiSCSIDiscoveryTargets list, which is read through its GetCount and GetItem.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [ComImport, Guid("CF86A2EB-8704-41C3-B017-86F3F0BF926F")]
    public interface IDSAsyncDiscoverTargetsResultHandler
    {
        //HRESULT OnDiscoverTargetsFinished(DWORD nErrorCode,
        //		IDSiSCSIDiscoveryTargets* ppTargets);
        [DispId(1610743808)]
        void OnDiscoverTargetsFinished([In] int nErrorCode, [In, MarshalAs(UnmanagedType.Interface)] IDSiSCSIDiscoveryTargets ppTargets);
    }
}
