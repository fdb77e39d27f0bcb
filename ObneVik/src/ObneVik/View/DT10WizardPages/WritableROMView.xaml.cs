/*
 * Code-behind for the writable-image page that passes user choices to the WritableROMVM held in
 * DataContext. The disc type list is filled on Loaded. The browse button opens a save dialog
 * seeded from ImagePath and writes the chosen path back. The catalog-folder dialog updates the
 * view model only when it is confirmed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static DotNetCommon.BaseAppCore;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Pages;
using Microsoft.Win32;

namespace ObneVik.View.DT10WizardPages
{
  public partial class WritableROMView
  {
    /// <summary>
    /// Casts on every read, so it throws if DataContext is not a WritableROMVM.
    /// </summary>
    private WritableROMVM _dataContext
    {
      get { return (WritableROMVM) DataContext; }
    }

    public WritableROMView()
    {
      InitializeComponent();

      // Runs on every Loaded event, so reloading the control reassigns the same values.
      this.Loaded += (sender, args) =>
      {
        cmbTargetDiscType.ItemsSource = Enum.GetValues(typeof(WritableDiscType)).Cast<WritableDiscType>();
      };
    }

    private void browseButton_Click(object sender, RoutedEventArgs e)
    {
      // Runs before CurrentImageTypeStr is read to build the dialog filter.
      _dataContext.RefreshExtension();
      var diag = new SaveFileDialog();
      diag.FileName = _dataContext.ImagePath;

      diag.Filter = EngineHelper.GetSingleReadMaskByExtension(_dataContext.CurrentImageTypeStr.ToLower());

      // FileInfo throws on a null or malformed ImagePath; the catch then uses a default name and
      // sets no initial directory.
      try
      {
        var fileinf = new FileInfo(_dataContext.ImagePath);
        if (fileinf.Directory != null && fileinf.Directory.Exists)
        {
          diag.InitialDirectory = fileinf.Directory.FullName;
        }
        diag.FileName = fileinf.Name;
      }
      catch (Exception)
      {
        diag.FileName = "NewWritable.mdx";
      }

      // ShowDialog returns a nullable bool, so cancelling leaves ImagePath unchanged.
      if (diag.ShowDialog() == true)
      {
        _dataContext.ImagePath = diag.FileName;
      }
    }

    private void ICFolderBrowseButton_Click(object sender, RoutedEventArgs e)
    {
      var icFolderDialog = new ICFolderDialog();
      icFolderDialog.FolderPath = _dataContext.PathInIC;
      icFolderDialog.Owner = BaseApp.m_MainWnd;
      icFolderDialog.ShowDialog();

      // The selected item and the folder path are copied together, and only on OK.
      if (icFolderDialog.WindowResult == MessageBoxResult.OK)
      {
        _dataContext.FolderItemInIc = icFolderDialog.selectedItem;
        _dataContext.PathInIC = icFolderDialog.FolderPath;
      }
    }
  }
}
