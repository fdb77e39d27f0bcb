/*
 * A wizard page that writes a disc image to a USB drive. The user picks the image through
 * BrowseCommand, and setting ImagePath reloads PlannedSpace from the engine's image info.
 * CanMoveToNextPage checks administrator rights first. It then sets the boot record and formatting
 * switches from the drive's state and probes the image against the drive's total free space.
 * MoveNextPageCommandExecute checks the license, turns a mapped-drive path into a UNC path and
 * probes the image again, asking for a password until the probe succeeds. It then checks for space
 * before handing over to the base page. The Password field is shared by both probes and carries a
 * password the user entered into later checks.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using ObneVik.ViewModel.Wizards.Pages.Base;
using EngineLib;
using System.IO;
using System.Windows;
using ObneVik.View.SecondaryWindows;
using ObneVik.AdminRightsFeatures;
using ObneVik.Utils;
using Microsoft.Win32;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.ViewModel.Wizards.Pages
{
    class WriteBootImageToUSBVM : USBCollectionDeviceBaseVM, IBrowseImageFileModel
    {
        /// <summary>
        /// Starts as an empty string and is replaced only by the value from the password dialog in
        /// MoveNextPageCommandExecute.
        /// </summary>
        public string Password;

        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        protected static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);

        /// <summary>
        /// Maps a path on a lettered drive to its network form through WNetGetConnection. For
        /// example, if drive Z: maps to \\host\share, then "Z:\isos\a.iso" has the root "Z:\" (3
        /// characters) removed and becomes \\host\share\isos\a.iso.
        /// </summary>
        public static bool GetUNCPath(string localMountPath, out string uncPath)
        {
            uncPath = null;
            const int NO_ERROR = 0;
            const int maxRemoteName = 512;
            StringBuilder remoteName = new StringBuilder(maxRemoteName);
            // The buffer capacity of 512 is passed by reference as the length the API may fill.
            int size = remoteName.Capacity;

            // can only get mapped network drives (exclude D:, C: etc)
            if (localMountPath.Length > 2 && localMountPath[1] == ':')
            {
                char c = localMountPath.ToLowerInvariant()[0];
                if (c >= 'a' && c <= 'z')
                {
                    // Only the two-character drive name such as "Z:" is queried. The call returns
                    // a non-zero error for drives that are not network connections, so those paths
                    // fall through to false and uncPath stays null.
                    if (WNetGetConnection(localMountPath.Substring(0, 2), remoteName, ref size) ==
                        NO_ERROR)
                    {
                        string dirPath = Path.GetFullPath(localMountPath).Substring(Path.GetPathRoot(localMountPath).Length);
                        // TrimEnd with an empty array removes trailing white space from the remote
                        // name.
                        uncPath = Path.Combine(remoteName.ToString().TrimEnd(new char[0]), dirPath);
                        return true;
                    }
                }
            }

            return false;
        }

        private string _imagePath;
        private RelayCommand _browseFile;
        public System.Windows.Input.ICommand BrowseCommand
        {
            get
            {
                return _browseFile ?? (_browseFile = new RelayCommand(BrowseFile, BrowseFileCanExecute));
            }
        }

        private void BrowseFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages);
            openFileDialog.CheckFileExists = true;
            // ImagePath may be null, empty or malformed, and FileInfo then throws. The catch keeps
            // the dialog opening in its default folder.
            try
            {
                FileInfo fileInfo = new FileInfo(ImagePath);
                if ( fileInfo.Directory != null && fileInfo.Directory.Exists)
                {
                    openFileDialog.InitialDirectory = fileInfo.Directory.FullName;
                }
            }
            catch (Exception)
            {
                
            }
            // ShowDialog returns a nullable bool, so it is compared with true. Cancelling leaves
            // ImagePath unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                ImagePath = openFileDialog.FileName;
            }
        }
        private bool BrowseFileCanExecute()
        {
            return true;
        }
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            // There is no equality check, so assigning the same path still re-reads the image info
            // and raises both notifications.
            set
            {
                _imagePath = value;
                RecalculateImageSize();
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private bool _isRewriteMBR;
        public bool IsRewriteMBR
        {
            get
            {
                return _isRewriteMBR;
            }
            set
            {
                if (_isRewriteMBR == value)
                {
                    return;
                }
                _isRewriteMBR = value;
                OnPropertyChanged("IsRewriteMBR");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private bool _isRewriteMBREnabled;
        public bool IsRewriteMBREnabled
        {
            get
            {
                return _isRewriteMBREnabled;
            }
            set
            {
                if (_isRewriteMBREnabled == value)
                {
                    return;
                }
                _isRewriteMBREnabled = value;
                OnPropertyChanged("IsRewriteMBREnabled");
            }
        }

        private bool _isLinuxImage;
        public bool IsLinuxImage
        {
            get
            {
                return _isLinuxImage;
            }
            set
            {
                if (_isLinuxImage == value)
                {
                    return;
                }
                _isLinuxImage = value;
                // A Linux image forces FAT32 with a rewritten boot record. Any other image resets
                // to NTFS without a rewrite.
                if (_isLinuxImage == true)
                {
                    FileSystem = BaseApp.HDDFS.FAT32;
                    IsRewriteMBR = true;
                }
                else
                {
                    IsRewriteMBR = false;
                    FileSystem = BaseApp.HDDFS.NTFS;
                }
                OnPropertyChanged("IsLinuxImage");
                OnPropertyChanged("FileSystem");
                OnPropertyChanged("IsRewriteMBR");
            }
        }

        public WriteBootImageToUSBVM(DTWizardBase wizard)
            : base(wizard)
        {
            // The defaults match the non-Linux branch of IsLinuxImage, so the first toggle to
            // Linux makes a consistent change.
            FileSystem = BaseApp.HDDFS.NTFS;
            Password = "";
            IsRewriteMBR = false;
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // While the wizard is locked, all validation is skipped and the page always allows
            // moving on. NextButtonUacRequired uses the same test.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
            return true;
            }
            if (!base.CanMoveToNextPage(false, notifyLinkedModel))
            {
                return false;
            }

            // Without administrator rights on a system older than Vista, the page is blocked with
            // an exclamation.
            if (!UACHelper.IsAdminRights() && !UACHelper.IsVistaOrHigher())
            {
                ErrorText.TranslationId = 10040;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                ErrorDescription.TranslationId = 8773;
                return false;
            }

            if (!IsLinuxImage)
            {
                // A drive that is not ready, or is formatted as something other than FAT32 or
                // NTFS, needs a new boot record. The switch is then forced on and locked.
                if (!CurrentPhysicalDevice.Value.IsReady || !(CurrentPhysicalDevice.Value.DriveFormat.ToLower() == "fat32" || CurrentPhysicalDevice.Value.DriveFormat.ToLower() == "ntfs"))
                {
                    IsRewriteMBR = true;
                    IsRewriteMBREnabled = false;
                }
                else
                {
                    IsRewriteMBREnabled = true;
                }
            }
            // A rewritten boot record always means formatting, so the formatting switch is forced
            // on and locked. This step runs after the block above so it sees a forced rewrite.
            if (IsRewriteMBR == true)
            {
                IsFormatting = true;
                IsFormatingEnabled = false;
            }
            else
            {
                IsFormatingEnabled = true;
            }

            //Here goes some validation
            //Image file
            if (!WizardPageValidations.IsPathParamsForExistingImageValid(this))
            {
                return false;
            }

            // This check always uses the total free space, whatever the formatting choice. The
            // move to the next page later picks between total and available space.
            long destinationSize = CurrentPhysicalDevice.Value.TotalFreeSpace;
            
            MountResult result = MountResult.mrFailed;
            do
            {
                // Any result but Ok or InvalidPassword stops here with error 8147. A wrong password
                // is accepted here and is dealt with only when moving to the next page.
                BaseApp.daemonEngine.GetMediaManager().CheckImageFile(ImagePath, Password, destinationSize, out result);
                if (result != MountResult.mrOk && result != MountResult.mrInvalidPassword) // mrFailed, mrAccessDenied, ...
                {
                    ErrorText.TranslationId = 8147;
                    return false;
                }
            } while (result != MountResult.mrInvalidPassword && result != MountResult.mrOk);

            // On Vista or later without administrator rights, an informational asterisk message is
            // set and the result comes from the base check without resetting the error state.
            if (!UACHelper.IsAdminRights() && UACHelper.IsVistaOrHigher())
            {   
                ErrorText.TranslationId = 10040;
                ErrorMessageImage = MessageBoxImage.Asterisk;
                return base.CanMoveToNextPage(false);
            }
            else
            {
                ErrorText.TranslationId = 0;
                return true;
            }
        }

        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }

            //Here we check image on password protection
            MountResult result = MountResult.mrFailed;
            string uncPath;
            // Paths on mapped drives are replaced with their UNC form before probing. This also
            // re-runs RecalculateImageSize through the ImagePath setter.
            if (GetUNCPath(ImagePath, out uncPath))
            {
                ImagePath = uncPath;
            }
            do
            {
                long destinationSize;
                // With formatting the whole drive counts, so TotalFreeSpace is used. Without it,
                // only AvailableFreeSpace does.
                if (IsFormatting == true)
                {
                    destinationSize = CurrentPhysicalDevice.Value.TotalFreeSpace;
                }
                else
                {
                    destinationSize = CurrentPhysicalDevice.Value.AvailableFreeSpace;
                }
                BaseApp.daemonEngine.GetMediaManager().CheckImageFile(ImagePath, Password, destinationSize, out result);
                if (result != MountResult.mrOk && result != MountResult.mrInvalidPassword) // mrFailed, mrAccessDenied, ...
                {
                    DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8147), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
                // Each InvalidPassword result opens the password dialog, and the loop probes again
                // with the new password. Any dialog result other than OK ends the move.
                if (result == MountResult.mrInvalidPassword)
                {
                    DevicePasswordRequest devicePassword = new DevicePasswordRequest();
                    devicePassword.Owner = BaseApp.m_MainWnd;
                    devicePassword.ShowDialog();
                    if (devicePassword != null && devicePassword.WindowResult != MessageBoxResult.OK)
                    {
                        return false;
                    }
                    Password = devicePassword.Password;
                }
            } while (result != MountResult.mrOk);

            if (InfoPanelStatus == BaseApp.DiscInfoPanelStatus.ExceededSpaceShow)
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(4438), MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            // The planned size is raised by 7% before it is compared. For example, a 4,000 MB
            // image counts as 4,280 MB, so MaxSpace must be at least that. Only a No answer stops
            // the move, and any other answer goes on.
            if ((PlannedSpace) * 1.07 > MaxSpace)
            {
                MessageBoxResult result1 = DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8798), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result1 == MessageBoxResult.Yes)
                {

                }
                else if (result1 == MessageBoxResult.No)
                {
                    return false;
                }
            }
            
            return base.MoveNextPageCommandExecute();
        }

        /// <summary>
        /// Net images get their validation refreshed before the size is read. Any exception,
        /// including one from imageInfo coming back null, sets PlannedSpace to 0.
        /// </summary>
        private void RecalculateImageSize()
        {
            try
            {
                IImageInfo imageInfo;
                BaseApp.daemonEngine.GetImageInfo(ImagePath, out imageInfo);
                if (imageInfo != null && imageInfo.ImageValidation == ImageValidation.ivNetImage)
                {
                    imageInfo.RefreshValidation(1);
                }
                PlannedSpace = imageInfo.FileSize;
                
                
            }
            catch (Exception)
            {
                PlannedSpace = 0;
            }
        }

        /// <summary>
        /// UAC elevation is needed for the Next button only when the wizard is unlocked, which
        /// matches the early return in CanMoveToNextPage.
        /// </summary>
        public override bool NextButtonUacRequired
        {
            get
            {
                if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
