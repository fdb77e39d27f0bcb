/*
 * Edits an image catalog entry's default mount settings: emulation device, VHD or TrueCrypt
 * parameter mask, drive letter, mount folder and DVD region. On load the stored image info is read
 * into ImagePropertiesDialogVM; without an item, the lists get defaults instead. OK checks the
 * mount folder, then writes the choices back to the image info and commits the catalog.
 * DefaultDevice holds the emulation type as a number for SPTD images and the parameter mask for
 * VHD or TrueCrypt images.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ElriNex;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.SecondaryWindows;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using MessageBox = System.Windows.MessageBox;
using ObneVik.Utils;

namespace ObneVik.View.SecondaryWindows
{
    public partial class ImagePropertiesDialog : BaseSecondaryWindow
    {
        /// <summary>
        /// Gives null if DataContext is replaced by something that is not an
        /// ImagePropertiesDialogVM.
        /// </summary>
        private ImagePropertiesDialogVM _dataContext => DataContext as ImagePropertiesDialogVM;

        /// <summary>
        /// May be null; the dialog then only shows defaults, and OK closes without saving anything.
        /// </summary>
        private readonly ICItem _icItem;

        public ImagePropertiesDialog(ICItem icItem)
        {
            InitializeComponent();
            DataContext = new ImagePropertiesDialogVM();
            Loaded += OnLoaded;
            _icItem = icItem;
        }

        /// <summary>
        /// Reads the image's stored mount options into the view model once the window has loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_icItem != null)
            {
                _dataContext.ICItem = _icItem;

                var icImageInfo = EngineHelper.GetImageInfoForICImage(_icItem.ImagePath);
                if (icImageInfo != null)
                {
                    if (EngineHelper.IsSPTDImage(_icItem.ImagePath))
                    {
                        var currentDeviceType = TDeviceEmulationType.etStandard;
                        try
                        {
                            // If DefaultDevice cannot be parsed as an integer, the emulation type
                            // stays etStandard.
                            currentDeviceType = (TDeviceEmulationType)Convert.ToInt32(icImageInfo.DefaultDevice);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        _dataContext.FillEmulationTypes(currentDeviceType);
                    }

                    if (EngineHelper.IsVHD(_icItem.ImagePath) || EngineHelper.IsTrueCrypt(_icItem.ImagePath))
                    {
                        int mask = 0;
                        // An empty string gives mask 0; any other text goes to Convert.ToInt32,
                        // and this call is not guarded.
                        if (icImageInfo.DefaultDevice != "")
                            mask = Convert.ToInt32(icImageInfo.DefaultDevice);
                        _dataContext.SetVHDParamsFromMask(mask);
                    }

                    // A null letter is passed on as an empty string.
                    var letter = string.IsNullOrEmpty(icImageInfo.DefaultLetter) ? "" : icImageInfo.DefaultLetter;
                    _dataContext.FillDriveLetters(letter);

                    // A stored mount folder turns on the mount-to-folder option and fills in its
                    // path.
                    if (!string.IsNullOrEmpty(icImageInfo.DefaultMountFolder))
                    {
                        _dataContext.MountToFolderIsChecked = true;
                        _dataContext.MountFolderPath = icImageInfo.DefaultMountFolder;
                    }

                    var currentRegion = icImageInfo.DefaultDVDRegion;
                    _dataContext.FillDvdRegions(currentRegion);
                }
            }
            else
            {
                // With no catalog item, every list is filled with defaults: no letter, standard
                // emulation and region 0.
                _dataContext.FillDriveLetters("");
                _dataContext.FillEmulationTypes(TDeviceEmulationType.etStandard);
                _dataContext.FillDvdRegions(0);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (_dataContext.MountToFolderIsChecked)
            {
                // The path must be non-blank, and a non-null result from
                // ValidateExistingDirectoryPath counts as a failure.
                if (_dataContext.MountFolderPath == null ||
                _dataContext.MountFolderPath.Trim() == "" ||
                Validators.ValidateExistingDirectoryPath(_dataContext.MountFolderPath) != null)
                {
                    DTMessageBox.Show(DTLocalization.GetString(8728), DTLocalization.GetString(4048), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var path = _dataContext.MountFolderPath;

                try
                {
                    // A folder that already has files or subfolders is refused with a warning.
                    if (Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any())
                    {
                        var message = DTLocalization.GetString(8837).Replace("{0}", path);
                        DTMessageBox.Show(message, DTLocalization.GetString(8836), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading the folder is reported with the path, and the
                    // dialog stays open.
                    DTMessageBox.Show(path, DTLocalization.GetString(4745), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

            }

            // Without a catalog item, the checks above still run, but nothing is saved.
            if (_icItem == null)
            {
                Close();
                return;
            }

            var _engine = EngineHelper.DaemonEngine;
            var iCat = _engine.GetImageCatalog();
            var icItemInfo = EngineHelper.GetImageInfoForICImage(_icItem.ImagePath);

            if (icItemInfo != null)
            {
                // Stays null for images that are neither SPTD nor VHD or TrueCrypt, or when the
                // emulation selection cannot be read, so the saved DefaultDevice is then cleared.
                string defaultDevice = null;

                if (EngineHelper.IsSPTDImage(_icItem.ImagePath))
                {
                    try
                    {
                        // The emulation type is read from the combo box's selected item, not from
                        // the view model, and stored as an invariant-culture integer.
                        defaultDevice = ((int)((ViewModelItem<TDeviceEmulationType>)cmbEmulationType.SelectedItem).Value).ToString(CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                if (EngineHelper.IsVHD(_icItem.ImagePath) || EngineHelper.IsTrueCrypt(_icItem.ImagePath))
                {
                    // Checked after the SPTD branch, so if both apply, the mask replaces the
                    // emulation type.
                    defaultDevice = _dataContext.GetVHDParamsFromMask().ToString(CultureInfo.InvariantCulture);
                }

                icItemInfo.DefaultDevice = defaultDevice;
                icItemInfo.DefaultLetter = ((ViewModelItem<string>)cmbDefaultLetter.SelectedItem).Value;
                icItemInfo.DefaultDVDRegion = _dataContext.CurrentDvdRegion.Value;
                // When mount-to-folder is off, the stored folder is cleared.
                icItemInfo.DefaultMountFolder = _dataContext.MountToFolderIsChecked ? _dataContext.MountFolderPath : null;

                // All fields are assigned before the one commit, so they are saved together.
                iCat.CommitChanges();
            }
            Close();
        }

        private void btnBrowseMountFolder_Click(object sender, RoutedEventArgs e)
        {
            // If the picker is cancelled, the current path is left as it was; the using block
            // disposes the WinForms dialog.
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _dataContext.MountFolderPath = folderBrowserDialog.SelectedPath;
                }
            }
        }
    }

}
