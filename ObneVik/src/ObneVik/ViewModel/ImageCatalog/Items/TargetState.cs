/*
 * Connection and availability states for image-catalog items.
 */
namespace ObneVik.ViewModel.ImageCatalog.Items
{
    public enum TargetState
    {
        Disconnected,
        Connected,
        Connecting,
        Refreshing,
        Online,
        Offline,
    }
}
