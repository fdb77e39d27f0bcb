using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Read-only list of LUNs reported by a target, indexed from zero to GetCount minus one.
    /// </summary>
    [ComImport, Guid("081D87E3-4600-4563-BE08-1215C32EB2FF")]
    public interface IDSiSCSITargetLuns
    {
        //HRESULT GetCount(DWORD* pCount);
        [DispId(1610743808)]
        int GetCount();

        //HRESULT GetItem(DWORD Index, BSTR* pbsLun, DWORD* pDeviceType, BSTR* pbsVendor, BSTR* pbsModel, BSTR* pbsRevision);
        [DispId(1610743809)]
        void GetItem([In] int Index, [MarshalAs(UnmanagedType.BStr)] out string pbsLun, out EDeviceType pDeviceType, [MarshalAs(UnmanagedType.BStr)] out string pbsVendor, [MarshalAs(UnmanagedType.BStr)] out string pbsModel, [MarshalAs(UnmanagedType.BStr)] out string pbsRevision);
    }
}
