namespace ObneVik.ViewModel
{
    public partial class DevicesViewModel
    {
        partial void ShowMountState(string imagePath)
        {
            DTLiteUltraBaseApp.OnImageMountStateChanged(imagePath);
        }
    }
}
