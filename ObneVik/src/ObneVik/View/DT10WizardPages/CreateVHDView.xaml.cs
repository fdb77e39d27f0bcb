/*
 * Fills the size-unit, file-system and disk-type drop-down lists from enum values each time the
 * control loads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static DotNetCommon.BaseAppCore;

namespace ObneVik.View.DT10WizardPages
{
    /// <summary>
    /// Interaction logic for CreateVHDView.xaml
    /// </summary>
    public partial class CreateVHDView : UserControl
    {
        public CreateVHDView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Assigning ItemsSource replaces each list rather than appending, so a repeated Loaded
            // event adds no duplicates; Enum.GetValues orders members by underlying value.
            cmbSizeMeasurement.ItemsSource = Enum.GetValues(typeof(SizeMeasurement)).Cast<SizeMeasurement>();
            cmbVHDFS.ItemsSource = Enum.GetValues(typeof(HDDFS)).Cast<HDDFS>();
            cmbVHDTD.ItemsSource = Enum.GetValues(typeof(HDDTD)).Cast<HDDTD>();
        }
    }
}
