/*
 * Keeps a copy of one device record from the device manager and serves every property from that
 * copy, turning the record's int flags into bools (nonzero is true) and a null source into an
 * empty string. Each Set method fills one parameter record with one raised flag and its value and
 * hands it to Apply. Apply stores the change and then refreshes the copy, so reads show the
 * manager's state as of construction or the last Apply.
 */
using ElriNex;

namespace ObneVik.ViewModel
{
    /// <summary>
    /// One virtual device of the bus service's device manager, as the device dialogs read and change it. Each setter
    /// sends one changed setting to the device manager and reads the device back.
    /// </summary>
    public class VirtualDevice
    {
        private readonly IDSDeviceManager _deviceManager;
        private TDevice _device;

        public VirtualDevice(IDSDeviceManager deviceManager, TDevice device)
        {
            _deviceManager = deviceManager;
            _device = device;
        }

        public string Id { get { return _device.bsId; } }

        /// <summary>The drive letter, '-' when the device has none.</summary>
        public char DeviceLetter
        {
            // Upper-cases the first character of the device path, so a path starting "e:" gives
            // 'E'.
            get { return string.IsNullOrEmpty(_device.bsDevicePath) ? '-' : char.ToUpperInvariant(_device.bsDevicePath[0]); }
        }

        public string MountFolder { get { return _device.bsMountedFolder; } }

        public string Source { get { return _device.bsSource ?? ""; } }

        public EDeviceType Type { get { return _device.edDeviceType; } }

        public bool IsWritable { get { return _device.bIsWritable != 0; } }

        public bool IsAttachSupported { get { return _device.bIsAdvancedDevice != 0; } }

        public int DvdRegion { get { return _device.nDvdRegion; } }

        public bool IsWorkAfterEject { get { return _device.bWorkAfterEject != 0; } }

        public void SetDeviceLetter(char letter)
        {
            // The char is narrowed to sbyte to fit the parameter's 8-bit letter field.
            Apply(new TDeviceParameters { bSetLetter = 1, cLetter = (sbyte)letter });
        }

        public void SetMountPoint(string mountFolder)
        {
            Apply(new TDeviceParameters { bSetMountFolder = 1, bsMountFolder = mountFolder });
        }

        public void SetDVDRegion(int region)
        {
            Apply(new TDeviceParameters { bSetDvdRegion = 1, nDvdRegion = region });
        }

        public void SetWorkAfterEject(bool workAfterEject)
        {
            Apply(new TDeviceParameters { bSetWorkAfterEject = 1, bWorkAfterEject = workAfterEject ? 1 : 0 });
        }

        private void Apply(TDeviceParameters parameters)
        {
            _deviceManager.SetDeviceParameters(_device.bsId, parameters);
            // Scans all devices by index because the record is found by id, not position; with no
            // match the old copy stays, and a later duplicate id would win.
            for (int i = 0; i < _deviceManager.DevicesCount; i++)
            {
                TDevice device;
                _deviceManager.GetDevice(i, out device);
                if (device.bsId == _device.bsId)
                    _device = device;
            }
        }
    }
}
