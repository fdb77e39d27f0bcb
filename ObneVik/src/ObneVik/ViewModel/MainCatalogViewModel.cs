/*
 * Builds the main menu's fixed list of eight catalog entries once the license state is ready.
 * Searching never removes entries: it only marks each one visible or hidden. Setting Filter
 * re-checks every entry against the text, then moves the selection to the first visible entry when
 * nothing usable is selected. Enter runs the selected entry's command. The search panel's right
 * margin widens while an update is available and is re-read each time the update event fires.
 */
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon;
using DotNetCommon.Utils;
using ObneVik.Utils;
using ObneVik.MainWindow;
using ObneVik.ViewModel.Wizards;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace ObneVik.ViewModel
{
    public class MainCatalogViewModel : NotifyPropertyChangedObject
    {
        /// <summary>
        /// The wider right margin (41 instead of 10) is used only while an update is available; see
        /// SearchPanelMargin.
        /// </summary>
        private static Thickness MIN_MARGIN = new Thickness(10, 0, 10, 0);
        private static Thickness MAX_MARGIN = new Thickness(10, 0, 41, 0);

        private string _filter;
        public string Filter
        {
            get { return _filter; }
            set
            {
                // Assigning the same text again raises no notification and does no re-filtering.
                if (_filter == value)
                    return;

                _filter = value;
                OnPropertyChanged("Filter");

                // Entries stay in the collection and only IsVisible changes. FilterItem reads the
                // Filter property, which already holds the new text at this point.
                foreach (MainCatalogItem item in FilteredCatalog)
                    item.IsVisible = FilterItem(item);

                // A selection that is still visible is kept. A new one is picked only when nothing
                // is selected or the selected entry has just become hidden. If no entry is
                // visible, the selection is left as it was.
                if (_selectedItem == null || (_selectedItem != null && !_selectedItem.IsVisible))
                {
                    foreach (MainCatalogItem item in FilteredCatalog)
                    {
                        if (!item.IsVisible)
                            continue;
                        SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private MainCatalogItem _selectedItem;
        public MainCatalogItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                    return;

                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public Thickness SearchPanelMargin
        {
            get
            {
                // The margin is computed on every read, so the update-available handler only has
                // to raise a change notification for bindings to pick up the new value.
                if (!DotNetCommon.BaseAppCore.IsUpdateAvailable())
                    return MIN_MARGIN;
                return MAX_MARGIN;
            }
        }

        private RelayCommand _enterPressedCommand;

        public ICommand EnterPressedCommand
        {
            // The command is created on first read and reused after that.
            get { return _enterPressedCommand ?? (_enterPressedCommand = new RelayCommand(ProcessEnter)); }
        }

        public void ProcessEnter()
        {
            // Does nothing when no entry is selected; otherwise the entry's own command runs with
            // a null parameter.
            SelectedItem?.Command.Execute(null);
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                return ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.ShowHelpCommand;
            }
        }

        public ObservableCollection<MainCatalogItem> FilteredCatalog
        {
            get;
        }
        = new ObservableCollection<MainCatalogItem>();

        public MainCatalogViewModel()
        {
            // The catalog stays empty until the license-state event fires.
            EventAggregator.OnLicenseStateSavedAndReady += LoadMainCatalogItems;
            EventAggregator.OnUpdateIsAvailable += () =>
            {
                OnPropertyChanged("SearchPanelMargin");
            };
        }

        private void LoadMainCatalogItems()
        {
            // Unsubscribing first makes the load run only once, even if the license event is
            // raised again later.
            EventAggregator.OnLicenseStateSavedAndReady -= LoadMainCatalogItems;
            var dc = DTLiteUltraBaseApp.m_MainWnd.DataContext;
            // Clearing first leaves the list holding exactly these eight entries, in this display
            // order.
            FilteredCatalog.Clear();

            FilteredCatalog.Add(new MainCatalogItem(6626, 6627, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.HideWizardCommand, null, "IcoMainCatalogImages"));
            FilteredCatalog.Add(new MainCatalogItem(6318, 6321, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.DrivesCatalogCommand, null, "IcoMainCatalogDrives"));
            FilteredCatalog.Add(new MainCatalogItem(4218, 6322, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.SettingsCatalogCommand, null, "IcoMainCatalogSettings"));

            FilteredCatalog.Add(new MainCatalogItem(8366, 6323, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.ShowLicenseCommand, null, "IcoMainCatalogLicense"));

            // The remaining four entries also pass a locked icon and a short key; the first four
            // pass only a normal icon.
            FilteredCatalog.Add(new MainCatalogItem(8380, 6324, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.ImageEditorCatalogCommand, null, "IcoMainCatalogIE", "IcoMainCatalogIELocked", "new-image"));
            FilteredCatalog.Add(new MainCatalogItem(8154, 6325, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.BurnCatalogCommand, null, "IcoMainCatalogBurn", "IcoMainCatalogBurnLocked", "disc-burn"));
            FilteredCatalog.Add(new MainCatalogItem(9184, 6326, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.VHDCatalogCommand, null, "IcoMainCatalogVhd", "IcoMainCatalogVhdLocked", "virtual-hdd"));
            FilteredCatalog.Add(new MainCatalogItem(8903, 6327, ObneVik.MainWindow.DTLiteUltraMainWindowVM.Instance.USBCatalogCommand, null, "IcoMainCatalogUsb", "IcoMainCatalogUsbLocked", "usb"));
        }

        private bool FilterItem(object o)
        {
            var item = o as MainCatalogItem;

            // Objects that are not catalog entries are never shown.
            if (item == null)
                return false;

            // An empty or whitespace filter shows everything. Otherwise a case-insensitive
            // substring match on either the header or the description is enough.
            if ((string.IsNullOrWhiteSpace(Filter)) ||
                (item.Header.ToLowerInvariant().Contains(Filter.ToLowerInvariant())) ||
                (item.Description.ToLowerInvariant().Contains(Filter.ToLowerInvariant())))
                return true;

            return false;
        }
    }
}
