/*
 * Some names in this enum are aliases that share values, so the value 2 has two names and ToString
 * may return either one; no member has the value 1.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
    public enum TDeviceEmulationType
    {
        etNotDefine = -1,
        etStandard = 0,
        etSCSI = 2,
        etIDE = 3,
        DeviceEmulationType_Standard = etStandard,
        DeviceEmulationType_SCSI = etSCSI,
        DeviceEmulationType_IDE = etIDE
    }
}
