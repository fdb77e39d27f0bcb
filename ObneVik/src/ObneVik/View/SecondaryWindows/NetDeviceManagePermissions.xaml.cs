/*
 * Builds two lists of access levels, one for transfer and one for browsing, so the user can choose
 * permissions for an AuthDevice. Each list holds three localized entries for the trusted,
 * forbidden and request levels. The current selection of each list starts at the device's present
 * level. Every property raises a change notification for data binding. The choices are exposed
 * through CurrentTransferPermission and CurrentBrowsePermission, and nothing here writes them back
 * to the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using DotNetCommon.ViewModel.Base;
using ObneVik.ViewModel.Wizards.Pages;
using FileTransfer;

namespace ObneVik.View.SecondaryWindows
{
    public partial class NetDeviceManagePermissions : BaseSecondaryWindow
    {
        #region Variable
        /// <summary>
        /// Constants naming the three levels offered in both lists.
        /// </summary>
        public const eAccessLevel TRUSTED_VALUE = eAccessLevel.FT_ACCESS_LEVEL_TRUSTED;
        public const eAccessLevel BLOCKED_VALUE = eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN;
        public const eAccessLevel REQUEST_VALUE = eAccessLevel.FT_ACCESS_LEVEL_REQUEST;

        /// <summary>
        /// These fields are public, so assigning them directly skips the change notification that
        /// the properties raise.
        /// </summary>
        public ObservableCollection<ViewModelItem<eAccessLevel>> _transferPermissions;
        public ObservableCollection<ViewModelItem<eAccessLevel>> _browsePermissions;
        private ViewModelItem<eAccessLevel> _currentTransferPermission;
        private ViewModelItem<eAccessLevel> _currentBrowsePermission;

        public ObservableCollection<ViewModelItem<eAccessLevel>> TransferPermissions
        {
            get
            {
                return _transferPermissions;
            }
            set
            {
                // ObservableCollection keeps reference equality, so only a different instance
                // raises the notification.
                if (!Object.Equals(_transferPermissions, value))
                {
                    _transferPermissions = value;
                    OnPropertyChanged("TransferPermissions");
                }
            }
        }

        public ObservableCollection<ViewModelItem<eAccessLevel>> BrowsePermissions
        {
            get
            {
                return _browsePermissions;
            }
            set
            {
                if (!Object.Equals(_browsePermissions, value))
                {
                    _browsePermissions = value;
                    OnPropertyChanged("BrowsePermissions");
                }
            }
        }

        public ViewModelItem<eAccessLevel> CurrentTransferPermission
        {
            get
            {
                return _currentTransferPermission;
            }
            set
            {
                if (!Object.Equals(_currentTransferPermission, value))
                {
                    _currentTransferPermission = value;
                    OnPropertyChanged("CurrentTransferPermission");
                }
            }
        }

        public ViewModelItem<eAccessLevel> CurrentBrowsePermission
        {
            get
            {
                return _currentBrowsePermission;
            }
            set
            {
                if (!Object.Equals(_currentBrowsePermission, value))
                {
                    _currentBrowsePermission = value;
                    OnPropertyChanged("CurrentBrowsePermission");
                }
            }
        }
        #endregion
        
        public NetDeviceManagePermissions(AuthDevice selectedDevice)
        {
            InitializeComponent();

            // The lists use the same labels but separate item objects. The order is trusted,
            // forbidden, then request.
            TransferPermissions = new ObservableCollection<ViewModelItem<eAccessLevel>>();
            TransferPermissions.Add(new ViewModelItem<eAccessLevel>(DTLocalization.GetString(6502), eAccessLevel.FT_ACCESS_LEVEL_TRUSTED));
            TransferPermissions.Add(new ViewModelItem<eAccessLevel>(DTLocalization.GetString(6252), eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN));
            TransferPermissions.Add(new ViewModelItem<eAccessLevel>(DTLocalization.GetString(6503), eAccessLevel.FT_ACCESS_LEVEL_REQUEST));

            BrowsePermissions = new ObservableCollection<ViewModelItem<eAccessLevel>>();
            BrowsePermissions.Add(new ViewModelItem<eAccessLevel>(DTLocalization.GetString(6502), eAccessLevel.FT_ACCESS_LEVEL_TRUSTED));
            BrowsePermissions.Add(new ViewModelItem<eAccessLevel>(DTLocalization.GetString(6252), eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN));
            BrowsePermissions.Add(new ViewModelItem<eAccessLevel>(DTLocalization.GetString(6503), eAccessLevel.FT_ACCESS_LEVEL_REQUEST));

            // FirstOrDefault gives null when the device level matches none of the three values,
            // leaving that list with no selection. Example: BrowseAccessLevel
            // FT_ACCESS_LEVEL_REQUEST selects the third browse item.
            CurrentTransferPermission = TransferPermissions.FirstOrDefault(item => item.Value == selectedDevice.TransferAccessLevel);
            CurrentBrowsePermission = BrowsePermissions.FirstOrDefault(item => item.Value == selectedDevice.BrowseAccessLevel);
        }
        
    }
}
