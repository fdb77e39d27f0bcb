/*
 * Code-behind for the USB boot-image page that passes device refresh, image selection and dropped
 * files to the WriteBootImageToUSBVM held in DataContext. The file system choices come from HDDFS
 * when the control loads. ImagePath can be set through the binding, from an open dialog, or by
 * dropping a file that passes validation.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static DotNetCommon.BaseAppCore;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Pages;
using Microsoft.Win32;
using DotNetCommon.Utils;

namespace ObneVik.View.DT10WizardPages
{
  public partial class WriteBootImageToUSBView
  {
    public WriteBootImageToUSBView()
    {
      InitializeComponent();

      this.Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
      // Offers every HDDFS value.
      cmbHDDFS.ItemsSource = Enum.GetValues(typeof(HDDFS)).Cast<HDDFS>();
    }

    private void browseButton_Click(object sender, RoutedEventArgs e)
    {
      var diag = new OpenFileDialog();
      diag.Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages);
      // The dialog will not accept a name that does not match an existing file.
      diag.CheckFileExists = true;
      // An invalid ImagePath only means no initial directory is set, because the exception is
      // swallowed.
      try
      {
        var fileinf = new FileInfo(((WriteBootImageToUSBVM)DataContext).ImagePath);
        if (fileinf.Directory != null && fileinf.Directory.Exists)
        {
          diag.InitialDirectory = fileinf.Directory.FullName;
        }
      }
      catch (Exception)
      {
      }

      if (diag.ShowDialog() == true)
      {
        ((WriteBootImageToUSBVM)DataContext).ImagePath = diag.FileName;
      }
    }

    private void RefreshDevice_Click(object sender, RoutedEventArgs e)
    {
      ((WriteBootImageToUSBVM)DataContext).Refresh();
    }
    private void imageFileTextBox_PreviewDragOver(object sender, DragEventArgs e)
    {
      // Handling this in the preview pass stops the TextBox's built-in drag handling from
      // overriding Copy; the drop handler does the filtering.
      e.Effects = DragDropEffects.Copy;
      e.Handled = true;
    }

    private void imageFileTextBox_PreviewDrop(object sender, DragEventArgs e)
    {
      var dataObject = e.Data as DataObject;
      // Ignores drops that are not files, and empty file lists.
      if (dataObject == null || !dataObject.ContainsFileDropList() || dataObject.GetFileDropList().Count == 0)
      {
        return;
      }
      // Only the first file is used: if three files are dropped, the other two are ignored.
      var path = dataObject.GetFileDropList()[0];
      // ImagePath changes only when validation returns true.
      if (Validators.ValidateDragNDropImage(path) == true)
      {
        ((WriteBootImageToUSBVM)DataContext).ImagePath = path;
      }
    }
  }
}
