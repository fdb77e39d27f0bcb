/*
 * Code-behind for a wizard page that, once loaded, fills two combo boxes with the values of the
 * HDDFS and HDDTD enums.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for CreateVHDView.xaml
    /// </summary>
    public partial class CreateVHDView : UserControl
    {
        public CreateVHDView()
        {
         
           InitializeComponent();
            
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Enum.GetValues returns values in ascending numeric order, and Cast gives the combo
            // boxes typed items.
            cmbVHDFS.ItemsSource = Enum.GetValues(typeof(DotNetCommon.Enums.HDDFS)).Cast<DotNetCommon.Enums.HDDFS>();
            cmbVHDTD.ItemsSource = Enum.GetValues(typeof(DotNetCommon.Enums.HDDTD)).Cast<DotNetCommon.Enums.HDDTD>();
        }
    }
}
