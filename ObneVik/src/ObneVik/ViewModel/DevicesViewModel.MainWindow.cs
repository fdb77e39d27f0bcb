using System.Windows.Input;
using DotNetCommon;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.View.SecondaryWindows;

namespace ObneVik.ViewModel
{
    public partial class DevicesViewModel
    {
        private RelayCommand<VirtualDevice> _parametersCommand;

        public ICommand ParametersCommand => _parametersCommand ?? (_parametersCommand = new RelayCommand<VirtualDevice>(ShowParameters));

        partial void ShowMountState(string imagePath)
        {
            DTLiteUltraBaseApp.OnImageMountStateChanged(imagePath);
        }

        /// <summary>
        /// The device's letter, mount folder, DVD region and after-eject setting; the dialog applies what is confirmed
        /// and refreshes the device manager, whose event has this panel read the devices again.
        /// </summary>
        public void ShowParameters(VirtualDevice device)
        {
            new DeviceParametersDialog(device) { Owner = BaseApp.m_MainWnd }.ShowDialog();
        }
    }
}
