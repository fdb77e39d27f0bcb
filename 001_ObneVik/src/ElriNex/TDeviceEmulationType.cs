using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Values are not contiguous; 1 is not defined, so casts from native ints may yield unnamed
    /// values.
    /// </summary>
    [TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TDeviceEmulationType")]
    public enum TDeviceEmulationType
    {
        etNotDefine = -1,
        etStandard = 0,
        etSCSI = 2,
        etIDE = 3
    }
}
