/*
 * Gallery category of a network device's files: it adds nothing to NetDeviceCategory and only
 * passes the device to its constructor.
 */
using DotNetCommon.Structs;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;

namespace ObneVik.ViewModel.NetworkDeviceFiles
{
    public class NetDeviceGalleryCategory : NetDeviceCategory
    {
        public NetDeviceGalleryCategory(NetworkDevice device)
            : base(device)
        {
        }
    }
}
