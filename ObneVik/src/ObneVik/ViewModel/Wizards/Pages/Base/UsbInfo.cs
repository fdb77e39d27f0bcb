/*
 * Adapts a USB volume to the engine's device interfaces. UsbInfo answers IPhysicalDevice from its
 * USBDevice base, GetDeviceInfo wraps it in a UsbDeviceInfo, and that hands out a UsbMediaInfo.
 * Each layer holds a reference back to the same UsbInfo and reads sizes and names from it when
 * asked. Most members that a stick cannot answer return fixed values such as empty strings, 0, 1
 * or default structs.
 */
using ObneVik.Utils.Droid2Go;
using System.IO;
using EngineLib;

namespace ObneVik.ViewModel.Wizards.Pages.Base
{
    /// <summary>
    /// This class acts both as a "Device" and a "Media inside device" because
    /// Engine doesn't support USB. I have to fake the implementation.
    /// </summary>
    public class UsbInfo : USBDevice, IPhysicalDevice
    {
        public UsbInfo(DriveInfo driveInfo) : base(driveInfo)
        {
            
        }

        /// <summary>
        /// Builds a new instance from the other device's DriveInfo and copies its device name, Id
        /// and friendly name onto it.
        /// </summary>
        public UsbInfo(USBDevice usbDevice) : base(usbDevice.DriveInfo)
        {
            DeviceName = usbDevice.DeviceName;
            Id = usbDevice.Id;
            FriendlyName = usbDevice.FriendlyName;
        }


        /// <summary>
        /// The skip flag is ignored; each call makes a new wrapper that reads current values from
        /// this instance.
        /// </summary>
        public IDeviceInfo GetDeviceInfo(TypeVolumeProperties pSkipMediaInfo)
        {
            return new UsbDeviceInfo(this);
        }

        public string GetDeviceId()
        {
            return Id;
        }

        public sbyte GetLetter()
        {
            // The drive letter is narrowed to one byte and then read as signed; letters A to Z
            // have codes 0x41 to 0x5A, so they keep their value.
            return (sbyte)(byte)Letter;
        }

        public string GetMediaLabel()
        {
            return VolumeLabel;
        }

        public string GetVendor()
        {
            return "";
        }

        public string GetModel()
        {
            return FriendlyName ?? "";
        }

        public void RefreshDeviceInfo(int pForce)
        {
        }

        public string GetSysName()
        {
            return Name;
        }

        public TypeDeviceState GetState()
        {
            // Reports media present whatever IsReady says.
            return TypeDeviceState.vdsMediaPresent;
        }

        public string GetId()
        {
            return Id;
        }

        private class UsbDeviceInfo : IDeviceInfo
        {
            /// <summary>
            /// Internal so UsbMediaInfo, which holds only this wrapper, can reach the volume's
            /// sizes.
            /// </summary>
            internal UsbInfo _usbInfo;

            public UsbDeviceInfo(UsbInfo usbInfo)
            {
                _usbInfo = usbInfo;
            }

            public long GetDiskFreespace()
            {
                return _usbInfo.TotalFreeSpace;
            }
            
            public int GetDiskIsBlank()
            {
                // Blank means total size equals total free space: 1 when blank, 0 otherwise.
                if (_usbInfo.TotalSize == _usbInfo.TotalFreeSpace)
                {
                    return 1;
                }
              return 0;
            }

            public int GetDiskIsWritable()
            {
                return 1;
            }

            public IMediaInfo GetMediaInfo()
            {
                return new UsbMediaInfo(this);
            }

            public DiskType GetDiskType()
            {
                return DiskType.dtUNKNOWN;
            }

            public string GetDiskTypeStr()
            {
                if (_usbInfo.FriendlyName != null)
                {
                    return _usbInfo.FriendlyName;
                }
                else
                {
                    return "USB Unknown";
                }
            }

            public TDiskFileSystem GetDiskFileSystem()
            {
                return new TDiskFileSystem();
            }

            public int GetSupportedSpeedsCount(int IsReadSpeed)
            {
               // Reports one supported speed, and GetSupportedSpeed returns an empty TSpeed for
               // any index.
               return 1;
            }

            public TSpeed GetSupportedSpeed(int IsReadSpeed, int idx)
            {
                return new TSpeed();
            }

            // A stick has no drive data of a disc writer: the engine's "none" answers.
            public string GetVendor() { return ""; }
            public string GetModel() { return _usbInfo.FriendlyName ?? ""; }
            public string GetRevision() { return ""; }
            public uint GetBufferSizeInBytes() { return 0; }
            public uint GetDeviceWriteFormats() { return 0; }
            public uint GetDeviceReadFormats() { return 0; }
            public uint GetDeviceWriteModes() { return 0; }
            public uint GetDeviceReadModes() { return 0; }
            public TSpeed GetMaxSpeed(int IsReadSpeed) { return new TSpeed(); }
            public int GetBufUnderrunProtectionSupporting() { return 0; }
            public TMediaDiskStatus GetDiskStatus() { return default(TMediaDiskStatus); }
            public string GetSimpleDiskTypeStr() { return GetDiskTypeStr(); }
            public int GetDiskIsCD() { return 0; }
            public string GetMediaCode() { return ""; }
        }

        private class UsbMediaInfo : IMediaInfo
        {
            private UsbDeviceInfo _usbDeviceInfo;

            public UsbMediaInfo(UsbDeviceInfo usbDeviceInfo)
            {
                _usbDeviceInfo = usbDeviceInfo;
            }

            public long GetSize()
            {
                // Media size is the used part of the volume, from AvailableFreeSpace rather than
                // the TotalFreeSpace used above: 16 GB with 10 GB free gives 6 GB.
                return _usbDeviceInfo._usbInfo.TotalSize - _usbDeviceInfo._usbInfo.AvailableFreeSpace;
            }

            public int GetAudioLen()
            {
                return 0;
            }

            public int GetTracksNum()
            {
                return 0;
            }

            public int GetIsCD()
            {
                return 0;
            }

            public TTrackInfo GetTrack(int nTrackIdx, int bFull)
            {
                return new TTrackInfo();
            }

            public int GetSessionsNum()
            {
                return 0;
            }
        }
    }
}
