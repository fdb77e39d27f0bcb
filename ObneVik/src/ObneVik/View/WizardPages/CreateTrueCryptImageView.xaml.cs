/*
 * Code-behind for a wizard page that, once loaded, offers every HDDFS enum value in its media
 * file-system combo box.
 */
using DotNetCommon.Enums;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for CreateTrueCryptImageView.xaml
    /// </summary>
    public partial class CreateTrueCryptImageView : UserControl
    {
        public CreateTrueCryptImageView()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Loaded may fire again if the page re-enters the visual tree, and each time the list
            // is rebuilt.
            cmbMediaFS.ItemsSource = Enum.GetValues(typeof(HDDFS)).Cast<HDDFS>();
        }
    }
}
