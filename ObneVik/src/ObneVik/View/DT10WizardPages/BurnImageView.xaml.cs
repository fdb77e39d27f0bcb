/*
 * Code-behind for the page that chooses a disc image and a burn drive through the BurnImageVM. The
 * image path can come from a file dialog or from a file dropped on the path box, and either way it
 * is written to ImagePath. Refreshing the drive list is left to the view model.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ObneVik.Utils;
using DotNetCommon.Utils;

namespace ObneVik.View.DT10WizardPages
{
    public partial class BurnImageView 
    {
        private ViewModel.Wizards.Pages.BurnImageVM _dataContext
        {
            get
            {
                // Null when DataContext is not a BurnImageVM.
                return DataContext as ViewModel.Wizards.Pages.BurnImageVM;
            }
        }

        public BurnImageView()
        {
            InitializeComponent();
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages),
                CheckFileExists = true
            };

            try
            {
                // The dialog opens in the folder of the current ImagePath when that folder exists.
                // An unset or invalid path makes FileInfo throw, and the dialog then opens in its
                // default folder.
                var fileInfo = new FileInfo(_dataContext.ImagePath);
                if ((fileInfo.Directory != null) && fileInfo.Directory.Exists)
                {
                    saveFileDialog.InitialDirectory = fileInfo.Directory.FullName;
                }
            }
            catch (Exception)
            {
            }            

            var dialogResult = saveFileDialog.ShowDialog();
            // ShowDialog returns null or false on cancel, and in that case ImagePath is left
            // unchanged.
            if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
            {
                _dataContext.ImagePath = saveFileDialog.FileName;
            }
        }

        private void RefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.RefreshDevices();
        }

        private void imageFileTextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void imageFileTextBox_PreviewDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is used, and only when Validators accepts it as an
            // image.
            var filenames = ((DataObject)e.Data).GetFileDropList();
            if (filenames.Count == 0)
            {
                return;
            }
            var imageFile = filenames[0];
            if (Validators.ValidateDragNDropImage(imageFile))
            {
                _dataContext.ImagePath = imageFile;
            }
        }
    }
}
