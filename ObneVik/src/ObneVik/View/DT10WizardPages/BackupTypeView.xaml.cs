/*
 * Fills the task-type list from BackupTypeEnum when the control loads, and keeps the page model's
 * SelectedNetworkDevice (which decides IsNetworkDeviceTarget) in step with the choice: the chosen
 * list entry's device for a network task, none for a task of this PC.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.DT10WizardPages
{
    public partial class BackupTypeView : UserControl
    {
        private BackupTypeVM _dataContext;

        public BackupTypeView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            cmbBackupType.ItemsSource = Enum.GetValues(typeof(BackupTypeEnum)).Cast<BackupTypeEnum>();
            if (_dataContext != null)
                _dataContext.PropertyChanged -= DataContextOnPropertyChanged;
            _dataContext = (BackupTypeVM)DataContext;
            _dataContext.PropertyChanged += DataContextOnPropertyChanged;
            UpdateSelectedNetworkDevice();
        }

        private void DataContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedBackupType" || e.PropertyName == "CurrentNetworkDevice" || e.PropertyName == "SelectedNetworkDevice")
                UpdateSelectedNetworkDevice();
        }

        private void UpdateSelectedNetworkDevice()
        {
            // The placeholder entry carries no device, so it leaves no target either.
            _dataContext.SelectedNetworkDevice = _dataContext.SelectedBackupType == BackupTypeEnum.Network ? _dataContext.CurrentNetworkDevice?.Value : null;
        }
    }
}
