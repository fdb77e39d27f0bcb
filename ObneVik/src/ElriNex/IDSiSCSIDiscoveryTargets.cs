/*
 * A read-only COM list of target strings: GetCount returns the native DWORD out value as its
 * result, and GetItem returns the BSTR for one index.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    [ComImport, Guid("38C26606-33D1-4EEE-801F-FCEFB8B9EB3D")]
    public interface IDSiSCSIDiscoveryTargets
    {
        //HRESULT GetCount(DWORD* pCount);
        [DispId(1610743808)]
        int GetCount();

        //HRESULT GetItem(DWORD Index, BSTR* pbsTarget);
        [DispId(1610743809)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetItem([In] int Index);
    }
}
