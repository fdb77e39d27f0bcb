
/*
 * A device id with two flags, and a choice of two hash algorithms.
 */
namespace ObneVik.ViewModel
{
    public struct AttachedDeviceInfo
    {
        public string DeviceId;
        public bool IsEnabled;
        public bool VirtualDevicePriority;
    }

    enum HashEnum
    {
        md5,
        sha256
    }
}
