/*
 * Gallery file entry that adds no behavior to BaseNetDeviceFileVM.
 */
using ObneVik.ViewModel.NetworkDevices.Base;


namespace ObneVik.ViewModel.NetworkDeviceFiles
{
    public class NetDeviceGalleryFile : BaseNetDeviceFileVM
    {
        public NetDeviceGalleryFile()
        {
        }
    }
}
