/*
 * Drives the wizard page that burns an existing disc image to the selected drive. Setting
 * ImagePath recomputes the image's byte size, which feeds PlannedSpace for the space check. It
 * also asks the media manager about RMPS data to decide whether that option can be offered.
 * CanMoveToNextPage reports problems through ErrorText and related fields without any dialog.
 * MoveNextPageCommandExecute repeats most of the same checks with message boxes and, when the
 * image reports an invalid password, prompts for one and retries. Device lists, free-space state
 * and Finalize come from the DeviceInfo base class.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using Microsoft.Win32;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.ViewModel.Wizards.Pages
{
    class BurnImageVM : DeviceInfo, IBrowseImageFileModel
    {
        public BurnImageVM(DTWizardBase wizard)
            : base(wizard, true)
        {
            // Password starts empty and is replaced only after the password dialog in
            // MoveNextPageCommandExecute. The ImagePath backing field is set directly, so no image
            // or RMPS lookup runs for an empty path.
            Password = "";
            _imagePath = "";
            // The Finalize default is read from settings, falling back to 1 when absent, and
            // converted so that any nonzero value turns finalizing on.
            base.Finalize = Convert.ToBoolean(Settings.GetValue("GuiNamespace", "BurnImageFinalize", 1));

        }

        /// <summary>
        /// Passed to CheckImageFile in both validation paths; it keeps its value across attempts,
        /// so a password entered once is reused on later checks from this page.
        /// </summary>
        public string Password;

        #region ImagePath
        string _imagePath;
        RelayCommand _browse;

        public ICommand BrowseCommand
        {
            get
            {
                return _browse ??
                       (_browse = new RelayCommand(Browse, BrowseCanExecute));
            }
        }

        /// <summary>
        /// Opens a file picker filtered to every readable disc image type and stores the choice in
        /// ImagePath, which triggers the size and RMPS recalculation.
        /// </summary>
        private void Browse()
        {
            var dlg = new OpenFileDialog
                          {
                              Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages),
                              CheckFileExists = true,
                          };

            // Starts the dialog in the current image's folder when that folder exists. With the
            // initial empty path FileInfo throws, and the empty catch leaves the dialog at its
            // default folder.
            try
            {
                var fi = new FileInfo(ImagePath);
                if (fi.Directory != null && fi.Directory.Exists)
                {
                    dlg.InitialDirectory = fi.Directory.FullName;
                }
            }
            catch (Exception) { }

            if (dlg.ShowDialog() == true)
            {
                ImagePath = dlg.FileName;
            }
        }

        private bool BrowseCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Size and RMPS are recalculated before the change notifications are raised, so anything
        /// re-reading NextIsEnabled already sees the new PlannedSpace and RMPS state.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;
                RecalculateImageSize();
                RecalculateRMPS();
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region ImageSizeBytes
        long _imageSyzeBytes;
        public long ImageSizeBytes
        {
            get { return _imageSyzeBytes; }
            set
            {
                _imageSyzeBytes = value;
                // Mirroring the size into PlannedSpace is what lets the base class compare the
                // image against the disc's free space.
                PlannedSpace = _imageSyzeBytes;
                OnPropertyChanged("ImageSizeBytes");
            }
        }
        #endregion

        /// <summary>
        /// Asks the engine for image info and derives the number of bytes to burn. Any failure,
        /// including a null info object reaching fi.IsAudio, lands in the catch and sets the size
        /// to 0.
        /// </summary>
        private void RecalculateImageSize()
        {
            try
            {
                IImageInfo fi;
                BaseApp.daemonEngine.GetImageInfo(ImagePath, out fi);

                // Network images get their validation refreshed before the size fields are read.
                if (fi != null && fi.ImageValidation == ImageValidation.ivNetImage)
                {
                    fi.RefreshValidation(1);
                }
                
                // Audio images are sized by sector count at 2048 bytes per sector rather than by
                // file size; for example 300000 sectors give 614400000 bytes. The L suffix keeps
                // the product in 64-bit arithmetic.
                if (fi.IsAudio) 
                    ImageSizeBytes = fi.SectorsCount * 2048L;
                else
                {
                    ImageSizeBytes = fi.FileSize;
                }
            }
            catch (Exception)
            {
                ImageSizeBytes = 0;
            }
        }

        #region BurnRMPSData
        bool _burnRMPSData = false;
        public bool BurnRMPSData
        {
            // The stored choice is masked by availability, so the getter reports false whenever
            // the image has no usable RMPS data, whatever was last set.
            get { return BurnRMPSDataEnabled ? _burnRMPSData : false; }
            set
            {
                if (_burnRMPSData == value)
                    return;

                _burnRMPSData = value;
                OnPropertyChanged("BurnRMPSData");
            }
        }
        #endregion

        #region BurnRMPSDataEnabled
        bool _burnRMPSDataEnabled;
        public bool BurnRMPSDataEnabled
        {
            get { return _burnRMPSDataEnabled; }
            set
            {
                if (_burnRMPSDataEnabled == value)
                    return;

                _burnRMPSDataEnabled = value;
                OnPropertyChanged("BurnRMPSDataEnabled");
            }
        }

        /// <summary>
        /// Enables the RMPS option only when the media manager reports RMPS data as both present
        /// and correct, and selects it by default in that case. For example exists=1 with correct=0
        /// disables the option, and it reads as false.
        /// </summary>
        private void RecalculateRMPS()
        {
            int rmps_exists, rmps_correct;
            BaseApp.daemonEngine.GetMediaManager().CheckImageForRMPS(ImagePath, out rmps_exists, out rmps_correct);
            bool allowBurnRmps = Convert.ToBoolean(rmps_exists);
            bool correctRmps = Convert.ToBoolean(rmps_correct);

            BurnRMPSDataEnabled = allowBurnRmps && correctRmps;
            BurnRMPSData = BurnRMPSDataEnabled;
        }
        #endregion


        public override bool MovePrevPageCommandExecute()
        {
            return false;
        }

        /// <summary>
        /// Validation without dialogs: each failure sets translation ids and an icon for the page's
        /// error panel and returns false. When the wizard is neither unlocked nor fully unlocked,
        /// it returns true without checking anything.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (Wizard.IsWizardUnlocked || Wizard.FullyUnlocked)
            {
                if (WizardPageValidations.IsBurnToDiscValid(this)
                    && WizardPageValidations.IsPathParamsForExistingImageValid(this))
                {
                    // A used disc that is not rewritable cannot take the image at all, so this
                    // case is rejected before the image itself is inspected.
                    if (!EngineHelper.IsRWDisc(CurrentDiskType)
                        && UsedSpace != 0)
                    {
                        ErrorText.TranslationId = 4369;
                        ErrorDescription.TranslationId = 8719;
                        ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                        return false;
                    }

                    OnPropertyChanged("FinalizeEnabled");

                    // The media size from device info 0 of the selected drive is passed to
                    // CheckImageFile as its size argument.
                    long dummy = CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetMediaInfo().GetSize();
                    MountResult result = MountResult.mrFailed;
                    do
                    {
                        BaseApp.daemonEngine.GetMediaManager().CheckImageFile(ImagePath, Password, dummy, out result);
                        // Any result other than success or an invalid password fails at once.
                        // Since those two results also end the loop, the body runs once here and
                        // an invalid password is accepted, leaving the prompt to
                        // MoveNextPageCommandExecute.
                        if (result != MountResult.mrSuccess && result != MountResult.mrInvalidPassword) // mrFailed, mrAccessDenied, ...
                        {
                            ErrorText.TranslationId = 8147;
                            return false;
                        }
                    }
                    while ((result != MountResult.mrInvalidPassword) && (result != MountResult.mrSuccess));

                    // audio image on a non-CD disc
                    if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null &&
                        CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetDiskIsCD() != 1 &&
                        EngineHelper.IsAudioImage(ImagePath))
                    {
                        ErrorText.TranslationId = 8257;
                        return false;
                    }


                    // selected disk is not blank but used
                    if (EngineHelper.IsRWDisc(CurrentDiskType) &&
                        UsedSpace != 0)
                    {
                        // A used rewritable disc is allowed when NeedErase is set: the asterisk
                        // notice is set, and base validation runs with resetErrorState false so
                        // the notice is kept. Otherwise the page is blocked with a warning.
                        if (NeedErase)
                        {
                            ErrorText.TranslationId = 4369;
                            ErrorDescription.TranslationId = 8712;
                            ErrorMessageImage = System.Windows.MessageBoxImage.Asterisk;

                            return base.CanMoveToNextPage(false);
                        }
                        else
                        {
                            ErrorText.TranslationId = 8723;
                            ErrorMessageImage = System.Windows.MessageBoxImage.Warning;
                            return false;
                        }
                    }

                    return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on Next. It rechecks the license and feature state, then repeats the page's checks
        /// with message boxes, and finally records the chosen drive's index before handing off to
        /// the base class.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }

            if (!EngineHelper.IsRWDisc(CurrentDiskType) && UsedSpace != 0)
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(4369),
                               MessageBoxButton.OK,
                               MessageBoxImage.Hand);
                return false;
            }
            
            // The exceeded-space state is computed in the base class from PlannedSpace and the
            // disc's capacity.
            if(InfoPanelStatus == BaseApp.DiscInfoPanelStatus.ExceededSpaceShow)
            {
                DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(4438),
                               MessageBoxButton.OK,
                               MessageBoxImage.Hand);
                return false;
            }

            // non audio image that has additional sessions
            if (!EngineHelper.IsAudioImage(ImagePath) &&
                EngineHelper.IsMultisessionImage(ImagePath))
            {
                DTMessageBox.Show(Wizard.WizardWindow,
                                  Localization.GetString(8408),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Hand);
                return false;
            }

            long dummy = CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetMediaInfo().GetSize();
            MountResult result = MountResult.mrFailed;
            // Unlike the validation path, this loop prompts on mrInvalidPassword, stores the
            // entered password and checks again. It repeats until success, another failure result,
            // or the user closing the dialog without OK.
            do
            {
                BaseApp.daemonEngine.GetMediaManager().CheckImageFile(ImagePath, Password, dummy, out result);
                if (result != MountResult.mrSuccess && result != MountResult.mrInvalidPassword) // mrFailed, mrAccessDenied, ...
                {
                    DTMessageBox.Show(Wizard.WizardWindow,
                                  Localization.GetString(8147),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Hand);
                    return false;
                }
                else
                if (result == MountResult.mrInvalidPassword)
                {
                    DevicePasswordRequest dlg = new DevicePasswordRequest();
                    dlg.Owner = BaseApp.m_MainWnd;
                    dlg.ShowDialog();
                    if (dlg != null && dlg.WindowResult != MessageBoxResult.OK)
                    {
                        return false;
                    }
                    else
                    {
                        Password = dlg.Password;
                    }
                }
            }
            while (result != MountResult.mrSuccess);

            // audio image on a non-CD disc
            if (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null && 
                CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetDiskIsCD() != 1 &&
                EngineHelper.IsAudioImage(ImagePath))
            {
                DTMessageBox.Show(Wizard.WizardWindow,
                                  Localization.GetString(8257),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Hand);
                return false;
            }

            // Stores the selected target drive's position in PhysicalDevices as the app-wide
            // current device before the base transition.
            BaseApp.CurrentDevice = PhysicalDevices.IndexOf(CurrentPhysicalDevice);

            return base.MoveNextPageCommandExecute();
        }

        protected override string NextButtonStyleKey
        {
            get
            {
                return "ButtonOrange";
            }
        }

        /// <summary>
        /// Refreshing this page only rebuilds the target drive list through the base class.
        /// </summary>
        public override void Refresh()
        {
            this.RefreshDevices();
            
        }

    }
}
