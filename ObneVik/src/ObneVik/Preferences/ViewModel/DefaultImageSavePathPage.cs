/*
 * Lets the user switch custom output folders on or off and pick the folders for images, VHD, TC
 * and the virtual burner. Each value is a bindable property with a baseline copy loaded from
 * Settings, and its setter notifies the view and calls FireOptionChanged. BrowseFolderCommand
 * fills one path from a folder dialog. CanApply accepts the page only when custom folders are off
 * or all four paths pass IsPathValid. Apply then writes the switch and the paths under
 * Config\CustomFolders in the registry and reloads the baselines.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon;
using DotNetCommon.Utils;
using ObneVik.Preferences.ViewModel.Base;
using CustomFolder = DotNetCommon.BaseAppCore.CustomFolder;
using Settings = DotNetCommon.Utils.Settings;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace ObneVik.Preferences.ViewModel
{
    internal sealed class DefaultImageSavePathPage : PreferencesBasePage
    {
        #region Private fields

        /// <summary>
        /// Baselines set by InitValues, which IsAnyOptionChanged compares against the live fields
        /// below.
        /// </summary>
        private bool _isCustomFoldersCheckedOld;
        private string _imagesPathOld;
        private string _vhdPathOld;
        private string _tcPathOld;
        private string _virtualBurnerPathOld;

        private bool _isCustomFoldersChecked;
        private string _imagesPath;
        private string _vhdPath;
        private string _tcPath;
        private string _virtualBurnerPath;
        /// <summary>
        /// Created on first use of BrowseFolderCommand and reused afterwards.
        /// </summary>
        private RelayCommand<CustomFolder> _browseFolder;

        #endregion

        #region Public Properties

        /// <summary>
        /// Every setter here skips equal values, so neither PropertyChanged nor FireOptionChanged
        /// runs when nothing changed.
        /// </summary>
        public bool IsCustomFoldersChecked
        {
            get { return _isCustomFoldersChecked; }
            set
            {
                if (_isCustomFoldersChecked == value)
                    return;

                _isCustomFoldersChecked = value;
                OnPropertyChanged("IsCustomFoldersChecked");
                FireOptionChanged();
            }
        }

        public string ImagesPath
        {
            get { return _imagesPath; }
            set
            {
                if (_imagesPath == value)
                    return;

                _imagesPath = value;
                OnPropertyChanged("ImagesPath");
                FireOptionChanged();
            }
        }

        public string VHDPath
        {
            get { return _vhdPath; }
            set
            {
                if (_vhdPath == value)
                    return;

                _vhdPath = value;
                OnPropertyChanged("VHDPath");
                FireOptionChanged();
            }
        }

        public string TCPath
        {
            get { return _tcPath; }
            set
            {
                if (_tcPath == value)
                    return;

                _tcPath = value;
                OnPropertyChanged("TCPath");
                FireOptionChanged();
            }
        }

        public string VirtualBurnerPath
        {
            get { return _virtualBurnerPath; }
            set
            {
                if (_virtualBurnerPath == value)
                    return;

                _virtualBurnerPath = value;
                OnPropertyChanged("VirtualBurnerPath");
                FireOptionChanged();
            }
        }

        #endregion

        #region Commands

        public ICommand BrowseFolderCommand
        {
            get { return _browseFolder ?? (_browseFolder = new RelayCommand<CustomFolder>(BrowseFolder)); }
        }

        /// <summary>
        /// The folder argument picks both the path that seeds the dialog and the property that
        /// receives the choice. An unknown CustomFolder value throws ArgumentOutOfRangeException
        /// before the dialog is shown.
        /// </summary>
        private void BrowseFolder(CustomFolder folder)
        {
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {

            switch (folder)
            {
                case CustomFolder.Images:
                    folderBrowser.SelectedPath = ImagesPath;
                    break;
                case CustomFolder.VHD:
                    folderBrowser.SelectedPath = VHDPath;
                    break;
                case CustomFolder.TC:
                    folderBrowser.SelectedPath = TCPath;
                    break;
                case CustomFolder.VirtualBurner:
                    folderBrowser.SelectedPath = VirtualBurnerPath;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("folder", folder, null);
            }


            // Only OK changes anything; cancelling or closing the dialog leaves all paths as they
            // were.
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                string destination = null;

                try
                {
                    destination = folderBrowser.SelectedPath;
                }
                catch (Exception)
                {
                    // If reading the chosen path throws, a localized error is shown and no path is
                    // assigned.
                    DTMessageBox.Show(DTLocalization.GetString(6280), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                switch (folder)
                {
                    case CustomFolder.Images:
                        // Assigning through the property raises the change notifications. Picking
                        // the folder already shown does nothing, because of the setter's equality
                        // check.
                        ImagesPath = destination;
                        break;
                    case CustomFolder.VHD:
                        VHDPath = destination;
                        break;
                    case CustomFolder.TC:
                        TCPath = destination;
                        break;
                    case CustomFolder.VirtualBurner:
                        VirtualBurnerPath = destination;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("folder", folder, null);
                }
            }
            }
        }


        #endregion

        #region Ctor

        public DefaultImageSavePathPage(string icon, Localizable name) : base(icon, name)
        {
            InitValues();
        }

        #endregion

        #region Private methods

        protected override void InitValues()
        {
            // The chained assignment sets the baseline before the property setter runs. By the
            // time FireOptionChanged is called during loading, the baseline already equals the new
            // value.
            IsCustomFoldersChecked = _isCustomFoldersCheckedOld = Settings.IsCustomFoldersChecked;
            ImagesPath = _imagesPathOld = Settings.ImagesCustomFolder;
            VHDPath = _vhdPathOld = Settings.VHDCustomFolder;
            TCPath = _tcPathOld = Settings.TCCustomFolder;
            VirtualBurnerPath = _virtualBurnerPathOld = Settings.VirtualBurnerCustomFolder;
        }

        /// <summary>
        /// While custom folders stay off, edits to the paths alone do not mark the page changed.
        /// Trailing backslashes are trimmed on both sides, so C:\Img\ and C:\Img compare equal.
        /// This matches the single backslash that Apply adds when saving.
        /// </summary>
        protected override bool IsAnyOptionChanged()
        {
            if (IsCustomFoldersChecked != _isCustomFoldersCheckedOld) return true;
            if (IsCustomFoldersChecked && (ImagesPath.TrimEnd('\\') != _imagesPathOld.TrimEnd('\\'))) return true;
            if (IsCustomFoldersChecked && (VHDPath.TrimEnd('\\') != _vhdPathOld.TrimEnd('\\'))) return true;
            if (IsCustomFoldersChecked && (TCPath.TrimEnd('\\') != _tcPathOld.TrimEnd('\\'))) return true;
            if (IsCustomFoldersChecked && (VirtualBurnerPath.TrimEnd('\\') != _virtualBurnerPathOld.TrimEnd('\\'))) return true;

            return false;
        }

        #endregion

        #region Public methods

        public override bool CanApply()
        {
            // The custom folders are checked only while they are used (the saved paths are kept when they are off).
            return base.CanApply() && (!IsCustomFoldersChecked
                || (IsPathValid(ImagesPath) && IsPathValid(VHDPath) && IsPathValid(TCPath) && IsPathValid(VirtualBurnerPath)));
        }
        
        /// <summary>
        /// On the first failing rule it records a translation id in ErrorText and a warning icon in
        /// ErrorMessageImage, then returns false. CanApply's &amp;&amp; chain stops at the first
        /// invalid path, so the message describes that path.
        /// </summary>
        private bool IsPathValid(string imagePath)
        {
            // Any exception goes to the outer handler and gives the local-path message. Examples
            // are FileInfo rejecting a null or empty path, or a one-character path failing the
            // second index check.
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(imagePath);

                // Two leading backslashes select the network branch, for example
                // \\server\share\images.
                if (imagePath[0] == '\\' && imagePath[1] == '\\')
                {
                    //network path
                    try
                    {
                        var directory = new System.IO.DirectoryInfo(imagePath);

                        // A network folder must exist at this moment. A missing share and one that
                        // throws on access give the same network-path message.
                        if (!directory.Exists)
                        {
                            ErrorText.TranslationId = 4650;
                            ErrorMessageImage = MessageBoxImage.Warning;
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        ErrorText.TranslationId = 4650;
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }

                }
                else
                {
                    //local path
                    if (!System.IO.Path.IsPathRooted(imagePath) || imagePath.Contains(":\\") == false || (fi.Directory != null && !fi.Directory.Root.Exists))
                    {
                        // A local path fails when it is not rooted, has no drive separator
                        // followed by a backslash, or names a drive whose root does not exist.
                        // \Images fails the second test and Images\ the first, while X:\Images
                        // fails when drive X: is absent. The folder itself need not exist yet.
                        ErrorText.TranslationId = 8503;
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                ErrorText.TranslationId = 8503;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }
            return true;
        }


        public override void Apply()
        {
            Apply(true);
        }

        public override void Apply(bool throwErrorMessages)
        {
            // No validation happens here; IsPathValid runs only through CanApply. The four paths
            // are written whether or not custom folders are on.
            RegistryHelper.SetValue("Config\\CustomFolders", "CustomFoldersEnabled", IsCustomFoldersChecked);
            // Stored with the closing separator, as the wizards store the last folder: the readers append a file name.
            RegistryHelper.SetString("Config\\CustomFolders", "Images", ImagesPath.TrimEnd('\\') + "\\");
            // For example, D:\VHD\\ is trimmed to D:\VHD and saved as D:\VHD\.
            RegistryHelper.SetString("Config\\CustomFolders", "VHD", VHDPath.TrimEnd('\\') + "\\");
            RegistryHelper.SetString("Config\\CustomFolders", "TC", TCPath.TrimEnd('\\') + "\\");
            RegistryHelper.SetString("Config\\CustomFolders", "VirtualBurner", VirtualBurnerPath.TrimEnd('\\') + "\\");
            // Reloads both the live and the baseline values from Settings, so each pair matches
            // after the save.
            InitValues();
        }

        #endregion
    }
}
