/*
 * Wizard page code-behind that feeds user choices into the AdvancedMountVM held in DataContext.
 * Browsing sets its ImagePath from a file dialog, and opening the drive combo box refills its
 * drive letters first. Both handlers cast DataContext, so it must be an AdvancedMountVM.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Pages;
using Microsoft.Win32;

namespace ObneVik.View.WizardPages
{
    public partial class AdvancedMountView : UserControl
    {
        public AdvancedMountView()
        { 
            InitializeComponent();
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog browserDialog = new OpenFileDialog();
            // The single true flag picks which image types the filter offers; EngineHelper defines
            // each position's meaning.
            browserDialog.Filter = EngineHelper.GetReadImageMask(false, false, false, false, false, false, false, false, true, false, false, false);
            browserDialog.CheckFileExists = true;

            // ShowDialog returns a nullable bool, so cancelling or closing leaves ImagePath
            // unchanged.
            if (browserDialog.ShowDialog() == true)
            {
                ((AdvancedMountVM)DataContext).ImagePath = browserDialog.FileName;
            }
        }

        /// <summary>
        /// The list is rebuilt on every opening, so it reflects the drives present right then.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            ((AdvancedMountVM)DataContext).FillDriveLetters();
        }
    }
}
