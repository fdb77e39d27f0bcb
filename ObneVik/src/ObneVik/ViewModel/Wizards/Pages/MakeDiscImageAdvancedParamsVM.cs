/*
 * Backs the advanced-parameters page of the disc-imaging wizard as a bindable view model: each
 * setter stores its value, raises change notifications and, where page validity can change, also
 * re-raises NextIsEnabled. Choosing an image type drives the rest, because the CurrentImageType
 * setter re-enables or resets the advanced options for that format and swaps the extension on
 * ImagePath. Imaging profiles are fetched lazily from the engine's media manager, and picking one
 * refreshes which DPM, sub-channel and error-correction controls are shown. The constructor seeds
 * defaults, CanMoveToNextPage validates password and split input, and SetProfileParameters pushes
 * the user's choices into the selected profile.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ObneVik.Utils;
using DotNetCommon.Utils;
using EngineLib;
using Microsoft.Win32;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using ObneVik.ViewModel.Interfaces;
using System.IO;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Extends DeviceInfo, which supplies the wizard, settings, device and speed members used here,
    /// and implements the password, split and browse interfaces so that shared wizard validations
    /// and controls can work against this page.
    /// </summary>
    class MakeDiscImageAdvancedParamsVM : DeviceInfo, IPasswordSetModel, ISplitFileControls, IBrowseImageFileModel
    {
        #region --> Image path

        private ICommand _browseFile;
        /// <summary>
        /// Full target path of the image; its extension is kept in step with the chosen image type
        /// by RefreshExtension.
        /// </summary>
        private string _imagePath;
        public string ImagePath
        {

            get
            {
                return _imagePath;
            }
            set
            {
                if (_imagePath == value) return;
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                // NextIsEnabled is re-raised so the wizard re-checks whether the page may advance
                // after the path changes.
                OnPropertyChanged("NextIsEnabled");
            }
        }
        public ICommand BrowseCommand
        {
            // The command is created on first access and cached, so every binding shares one
            // instance.
            get { return _browseFile ?? (_browseFile = new RelayCommand(BrowseFile, BrowseFileCanExecute)); }
        }

        private void BrowseFile()
        {
            // Normalises the extension first, so the dialog opens on a name that matches the
            // currently selected format and filter.
            RefreshExtension();
            var openDlg = new SaveFileDialog
                              {
                                  FileName = ImagePath,
                                  Filter =
                                      EngineHelper.GetSingleReadMaskByExtension(
                                          CurrentImageTypeStr.ToLower())
                              };
            FileInfo file;
            // FileInfo throws on a null, empty or malformed path, which is why the directory and
            // name are split out inside a try.
            try
            {
                file = new FileInfo(ImagePath);
                // The initial directory is only set when the folder exists; otherwise the dialog
                // falls back to its own default location.
                if ((file.Directory != null) && file.Directory.Exists)
                {
                    openDlg.InitialDirectory = file.Directory.FullName;
                }
                openDlg.FileName = file.Name;

            }
            catch (Exception)
            {
                // Fallback name used when ImagePath cannot be parsed as a path, for example before
                // any path has been entered.
                openDlg.FileName = @"NewImage.mdx";
            }

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as "keep the old path".
            if (openDlg.ShowDialog() == true)
            {
                ImagePath = openDlg.FileName;
            }


        }

        private bool BrowseFileCanExecute()
        {
            return true;
        }

        #endregion

        #region --> Skip bad blocks

        private bool _skipBadBlocks;

        /// <summary>
        /// Added to the base retry logic value in SetProfileParameters when SkipBadBlocks is on;
        /// see the trace there.
        /// </summary>
        private int _skipBadBlocksMode;
        public bool SkipBadBlocks
        {
            get
            {
                return _skipBadBlocks;
            }
            set
            {
                if (value == _skipBadBlocks) return;
                _skipBadBlocks = value;
                OnPropertyChanged("SkipBadBlocks");
            }
        }

        public int SkipBadBlocksMode
        {
            get
            {
                return _skipBadBlocksMode;
            }
            set
            {
                if (value == _skipBadBlocksMode) return;
                _skipBadBlocksMode = value;
                OnPropertyChanged("SkipBadBlocksMode");
            }
        }

        #endregion

        #region --> Compress image

        /// <summary>
        /// Int flag rather than bool, used as 0 or 1; it is loaded from settings in the constructor
        /// but reset to 0 whenever the image type changes.
        /// </summary>
        private int _compressImage;

        public int CompressImage
        {
            get { return _compressImage; }
            set
            {
                if (_compressImage == value)
                    return;
                _compressImage = value;

                OnPropertyChanged("CompressImage");
            }
        }

        #endregion

        #region --> Delete on failure

        /// <summary>
        /// Int flag; the constructor always starts it at 1, and it is never read from settings.
        /// </summary>
        private int _deleteOnFailure;

        public int DeleteOnFailure
        {
            get { return _deleteOnFailure; }
            set
            {
                if (_deleteOnFailure == value)
                    return;
                _deleteOnFailure = value;
                OnPropertyChanged("DeleteOnFailure");
            }
        }

        #endregion

        #region --> Image type

        /// <summary>
        /// Whether the split-file option may be used; it is set by
        /// RefreshIsEnabledForAdvancedControls and is true only for the MDS format.
        /// </summary>
        private bool _isSplitFileEnabled;

        public bool IsSplitFileEnabled
        {
            get { return _isSplitFileEnabled; }
            set
            {
                if (_isSplitFileEnabled == value)
                    return;
                _isSplitFileEnabled = value;
                OnPropertyChanged("IsSplitFileEnabled");
            }
        }

        private bool _isSplitFileChecked;

        public bool IsSplitFileChecked
        {
            get { return _isSplitFileChecked; }
            set
            {
                if (_isSplitFileChecked == value)
                    return;
                _isSplitFileChecked = value;
                OnPropertyChanged("IsSplitFileChecked");
                // SplitSize and NextIsEnabled are re-raised because the split validation reads
                // both the checkbox and the size, so toggling the checkbox can make the page valid
                // or invalid.
                OnPropertyChanged("SplitSize");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Split part size; it defaults to 700 both in settings lookups and in the restricted-mode
        /// defaults.
        /// </summary>
        private uint _splitSize;

        public uint SplitSize
        {
            get { return _splitSize; }
            set
            {
                if (_splitSize == value)
                    return;
                _splitSize = value;
                OnPropertyChanged("SplitSize");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        /// <summary>
        /// Always true, telling the shared password logic that leaving the password unset is
        /// acceptable.
        /// </summary>
        public bool IsSetPasswordOptional
        {
            get { return true; }
        }

        /// <summary>
        /// Only true for the MDX and MDS formats; other formats disable and uncheck password
        /// protection.
        /// </summary>
        private bool _isSetPasswordEnabled;

        public bool IsSetPasswordEnabled
        {
            get
            {
                return _isSetPasswordEnabled;
            }
            set
            {
                if (_isSetPasswordEnabled == value) return;
                _isSetPasswordEnabled = value;
                OnPropertyChanged("IsSetPasswordEnabled");
            }
        }
        #endregion

        #region --> Set image password

        private bool _isSetPasswordChecked;

        public bool IsSetPasswordChecked
        {
            get { return _isSetPasswordChecked; }
            set
            {
                if (_isSetPasswordChecked == value)
                    return;
                _isSetPasswordChecked = value;
                OnPropertyChanged("IsSetPasswordChecked");
                // Turning protection on or off changes whether the password fields must pass
                // validation, so the Next state is re-evaluated.
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value)
                    return;
                _password = value;
                OnPropertyChanged("Password");
                // Both Password and PasswordConfirm notify NextIsEnabled, since the password
                // validation run by CanMoveToNextPage depends on their values.
                OnPropertyChanged("NextIsEnabled");
            }
        }

        private string _passwordConfirm;

        public string PasswordConfirm
        {
            get { return _passwordConfirm; }
            set
            {
                if (_passwordConfirm == value)
                    return;
                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string IsSetPasswordCheckBoxTooltip
        {
            // Always null for this page.
            get { return null; }
        }

        #endregion

        #region --> Lock media

        /// <summary>
        /// Int flag; like CompressImage it is reset to 0 on every image type change and is only
        /// enabled for MDX and MDS.
        /// </summary>
        private int _lockMedia;

        public int LockMedia
        {
            get { return _lockMedia; }
            set
            {
                if (_lockMedia == value)
                    return;
                _lockMedia = value;
                OnPropertyChanged("LockMedia");
            }
        }

        #endregion

        #region --> Open device in share mode

        /// <summary>
        /// Int flag loaded from settings; reset to 0 whenever the image type changes.
        /// </summary>
        private int _openDeviceExclusive;

        public int OpenDeviceExclusive
        {
            get { return _openDeviceExclusive; }
            set
            {
                if (_openDeviceExclusive == value)
                    return;
                _openDeviceExclusive = value;
                OnPropertyChanged("OpenDeviceExclusive");
            }
        }

        #endregion

        #region --> Number of retries

        /// <summary>
        /// Copied into the profile's nRetries by SetProfileParameters, but only when the profile
        /// reports bRetriesExist.
        /// </summary>
        private int _numberOfRetries;

        public int NumberOfRetries
        {
            get { return _numberOfRetries; }
            set
            {
                if (_numberOfRetries == value)
                    return;
                _numberOfRetries = value;
                OnPropertyChanged("NumberOfRetries");
            }
        }

        #endregion

        #region --> Hardware error correction
        /// <summary>
        /// Int flag copied to the profile's bHEC in SetProfileParameters when the profile reports
        /// bHECExist; its control is shown only for such profiles.
        /// </summary>
        private int _hardwareErrorCorrection;

        public int HardwareErrorCorrection
        {
            get { return _hardwareErrorCorrection; }
            set
            {
                if (_hardwareErrorCorrection == value)
                    return;
                _hardwareErrorCorrection = value;
                OnPropertyChanged("HardwareErrorCorrection");
            }
        }

        #endregion

        #region --> Ignore mode
        private int _currentIgnoreErrorsMode;

        public int CurrentIgnoreErrorsMode
        {
            get { return _currentIgnoreErrorsMode; }
            set
            {
                if (_currentIgnoreErrorsMode == value)
                    return;
                _currentIgnoreErrorsMode = value;
                OnPropertyChanged("CurrentIgnoreErrorsMode");
            }
        }

        #endregion

        #region --> Sub channels
        /// <summary>
        /// Holds the value (0, 1 or 2) of the item chosen from AvailiableSubChannels and is copied
        /// to the profile's nSubchannel when the profile supports sub-channels.
        /// </summary>
        private int _currentSubChanelMode;

        public int CurrentSubChanelMode
        {
            get { return _currentSubChanelMode; }
            set
            {
                if (_currentSubChanelMode == value)
                    return;
                _currentSubChanelMode = value;
                OnPropertyChanged("CurrentSubChanelMode");
            }
        }
        #endregion

        #region --> High Precesion DPM

        /// <summary>
        /// Int flag written to bDpmHighPrecision; RefreshImagingProfileVisibilities resets it from
        /// the profile each time the profile changes.
        /// </summary>
        private int _dpmHighPrecision;

        public int DPMHighPrecision
        {
            get { return _dpmHighPrecision; }
            set
            {
                if (_dpmHighPrecision == value)
                    return;
                _dpmHighPrecision = value;
                OnPropertyChanged("DPMHighPrecision");
            }
        }

        /// <summary>
        /// Shown only when the current profile reports a DPM speed setting.
        /// </summary>
        private Visibility _dpmVisibility;

        public Visibility DPMVisibility
        {
            get { return _dpmVisibility; }
            set
            {
                if (_dpmVisibility == value)
                    return;
                _dpmVisibility = value;
                OnPropertyChanged("DPMVisibility");
            }
        }


        /// <summary>
        /// Enables the high-precision DPM control only when the profile reports that option.
        /// </summary>
        private bool _dpmHighPrecisionEnabled;

        public bool DPMHighPrecisionEnabled
        {
            get { return _dpmHighPrecisionEnabled; }
            set
            {
                if (_dpmHighPrecisionEnabled == value)
                    return;
                _dpmHighPrecisionEnabled = value;
                OnPropertyChanged("DPMHighPrecisionEnabled");
            }
        }

        private Visibility _subchannelsVisibility;

        public Visibility SubchannelsVisibility
        {
            get { return _subchannelsVisibility; }
            set
            {
                if (_subchannelsVisibility == value)
                    return;
                _subchannelsVisibility = value;
                OnPropertyChanged("SubchannelsVisibility");
            }
        }

        private Visibility _hardwareErrorCorrectionVisibility;

        public Visibility HardwareErrorCorrectionVisibility
        {
            get { return _hardwareErrorCorrectionVisibility; }
            set
            {
                if (_hardwareErrorCorrectionVisibility == value)
                    return;
                _hardwareErrorCorrectionVisibility = value;
                OnPropertyChanged("HardwareErrorCorrectionVisibility");
            }
        }

        #endregion

        #region --> Page refreshers

        /// <summary>
        /// The enabled flags in this group are driven solely by RefreshIsEnabledForAdvancedControls
        /// from the chosen image type.
        /// </summary>
        private bool _compressImageEnabled;

        public bool CompressImageEnabled
        {
            get
            {
                return _compressImageEnabled;
            }
            set
            {
                if (_compressImageEnabled == value)
                    return;
                _compressImageEnabled = value;
                OnPropertyChanged("CompressImageEnabled");
            }
        }

        private bool _lockMediaEnabled;

        public bool LockMediaEnabled
        {
            get
            {
                return _lockMediaEnabled;
            }
            set
            {
                if (_lockMediaEnabled == value)
                    return;
                _lockMediaEnabled = value;
                OnPropertyChanged("LockMediaEnabled");
            }
        }

        private bool _openDeviceExclusiveEnabled;

        public bool OpenDeviceExclusiveEnabled
        {
            get
            {
                return _openDeviceExclusiveEnabled;
            }
            set
            {
                if (_openDeviceExclusiveEnabled == value)
                    return;
                _openDeviceExclusiveEnabled = value;
                OnPropertyChanged("OpenDeviceExclusiveEnabled");
            }
        }
        #endregion

        #region --> Imaging profile
        private int _currentImagingProfileIndex;

        /// <summary>
        /// The value must be a valid index into ImagingProfiles; the setter looks the profile up by
        /// index, so an out-of-range value throws instead of clearing the selection.
        /// </summary>
        public int CurrentImagingProfileIndex
        {
            get
            {
                return _currentImagingProfileIndex;
            }
            set
            {
                if (_currentImagingProfileIndex == value) return;
                _currentImagingProfileIndex = value;
                OnPropertyChanged("CurrentImagingProfileIndex");
                // Routing the index through CurrentImagingProfile keeps the description text and
                // control visibilities in step with the selection.
                CurrentImagingProfile = ImagingProfiles[_currentImagingProfileIndex].Value;
            }
        }

        private IGrabberProfile _currentImagingProfile;

        public IGrabberProfile CurrentImagingProfile
        {
            get
            {
                return _currentImagingProfile;
            }
            set
            {
                if (_currentImagingProfile == value) return;
                _currentImagingProfile = value;
                OnPropertyChanged("CurrentImagingProfile");
                OnPropertyChanged("CurrentImagingProfileDescription");
                // Every profile switch re-reads the profile's capabilities, so DPM, sub-channel
                // and error-correction controls appear or collapse to match.
                RefreshImagingProfileVisibilities();
            }
        }
        private ObservableCollection<ViewModelItem<IGrabberProfile>> _imagingProfiles;

        /// <summary>
        /// Built on first access from the engine; the constructor's first read triggers the fetch.
        /// </summary>
        public ObservableCollection<ViewModelItem<IGrabberProfile>> ImagingProfiles
        {
            get
            {
                if (_imagingProfiles == null)
                {
                    CreateImagingProfilesCollection();
                }
                return _imagingProfiles;
            }
        }
        public string CurrentImagingProfileDescription
        {
            get
            {
                // With no profile selected the description is empty rather than an engine lookup.
                if (CurrentImagingProfile == null)
                {
                    return string.Empty;
                }
                int descriptionId;
                // The profile yields only a numeric id; the visible text comes from Localization.
                CurrentImagingProfile.GetDescriptionId(out descriptionId);
                return Localization.GetString(descriptionId);
            }

        }

        private bool _profilesEnabled;

        /// <summary>
        /// Whether the profile selector is usable; true only for MDX and MDS.
        /// </summary>
        public bool ProfilesEnabled
        {
            get { return _profilesEnabled; }
            set
            {
                if (_profilesEnabled == value)
                    return;
                _profilesEnabled = value;
                OnPropertyChanged("ProfilesEnabled");
            }
        }

        #endregion

        #region --> Constructors

        public MakeDiscImageAdvancedParamsVM(DTWizardBase wizard)
            : base(wizard, true)
        {
            // CompressImage and DeleteOnFailure are set regardless of unlock state; note that
            // selecting an image type later resets CompressImage to 0.
            CompressImage = Settings.GetValue("GuiNamespace", "MakeCompress", 0);
            DeleteOnFailure = 1;
            // Saved settings are honoured only when the wizard is fully unlocked; otherwise the
            // hard-coded values below apply, which match the settings defaults. Convert.ToBoolean
            // turns any non-zero stored int into true.
            if (Wizard.FullyUnlocked)
            {
                IsSplitFileChecked = Convert.ToBoolean(Settings.GetValue("GuiNamespace",
                                                                               "MakeSplit", 0));
                SplitSize = (uint)Settings.GetValue("GuiNamespace",
                                                                              "MakeSplitSize", 700);
                LockMedia = Settings.GetValue("GuiNamespace",
                                                               "MakeLockMedia", 0);
                OpenDeviceExclusive = Settings.GetValue("GuiNamespace",
                                                                             "MakeOpenExclusive", 0);
                NumberOfRetries = Settings.GetValue("GuiNamespace",
                                                                     "MakeNumberOfRetries", 3);
                SkipBadBlocks = Convert.ToBoolean(Settings.GetValue("GuiNamespace",
                                                                                     "MakeIgnoreBad", 0));
            }
            else
            {
                IsSplitFileChecked = false;
                SplitSize = 700;
                LockMedia = 0;
                OpenDeviceExclusive = 0;
                NumberOfRetries = 3;
                SkipBadBlocks = false;
            }

            // Both password fields start empty rather than null.
            Password = PasswordConfirm = string.Empty;
            // Selects the first profile directly; this matches CurrentImagingProfileIndex, which
            // still holds its default of 0.
            var firstProfile = ImagingProfiles.FirstOrDefault();
            if (firstProfile != null && firstProfile.Value != null)
            {
                CurrentImagingProfile = firstProfile.Value;
            }
            CurrentSubChanelMode = 0;
            // Needed when no profile exists: CurrentImagingProfile stays null, its setter never
            // fires, and this call is what collapses the DPM, sub-channel and error-correction
            // controls.
            RefreshImagingProfileVisibilities();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true,
                                               bool notifyLinkedModel = true)
        {
            // When the wizard is neither unlocked nor fully unlocked, the page always allows
            // moving on and skips both the validations and the base check.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return true;
            }
            // Password input is validated before split input; the first failure stops the check.
            if (!WizardPageValidations.IsPasswordParamsValid(this))
            {
                return false;
            }
            if (!WizardPageValidations.IsSplitParamsValid(this))
            {
                return false;
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
        #endregion

        #region --> Create available image types

        /// <summary>
        /// Formats offered on the page; the order of AvailableImageTypes, not this enum, decides
        /// which one is selected first.
        /// </summary>
        public enum ImageType
        {
            MDX,
            MDS,
            ISO,
            APE
        }

        private void CreateImagingProfilesCollection()
        {
            var mediaMgr = BaseApp.daemonEngine.GetMediaManager();
            // The field is assigned before the loop because the loop adds through the
            // ImagingProfiles getter; with the field still null that getter would call this method
            // again.
            _imagingProfiles = new ObservableCollection<ViewModelItem<IGrabberProfile>>();
            IGrabberProfiles profiles;
            mediaMgr.GetGrabberProfiles(out profiles);
            // Refreshes the engine's profile list before counting, so the count and items reflect
            // the current state.
            profiles.RefreshInfo();
            var profileCount = profiles.GetCount();
            for (var i = 0; i < profileCount; i++)
            {
                string profileName;
                profiles.GetItem(i).GetName(out profileName);
                // Each item pairs the profile's display name with the profile object that later
                // receives SetParams.
                ImagingProfiles.Add(new ViewModelItem<IGrabberProfile>(profileName, profiles.GetItem(i)));
            }
        }

        private void RefreshImagingProfileVisibilities()
        {
            // No profile means nothing profile-specific can be set, so every related control is
            // hidden and high precision is cleared to 0.
            if (CurrentImagingProfile == null)
            {
                DPMVisibility = Visibility.Collapsed;
                DPMHighPrecision = Convert.ToInt32(false);
                DPMHighPrecisionEnabled = false;
                SubchannelsVisibility = Visibility.Collapsed;
                HardwareErrorCorrectionVisibility = Visibility.Collapsed;
                return;
            }
            TProfileParams profileParams;
            CurrentImagingProfile.GetParams(out profileParams);
            DPMVisibility = Convert.ToBoolean(profileParams.bDpmSpeedExist)
                                ? Visibility.Visible
                                : Visibility.Collapsed;
            // The existence flag is copied into DPMHighPrecision, so a profile that supports high
            // precision starts with it switched on and any earlier user choice is discarded.
            DPMHighPrecision = profileParams.bDpmHighPrecisionExist;
            DPMHighPrecisionEnabled = Convert.ToBoolean(profileParams.bDpmHighPrecisionExist);
            SubchannelsVisibility = Convert.ToBoolean(profileParams.bSubchannelExist)
                                        ? Visibility.Visible
                                        : Visibility.Collapsed;
            HardwareErrorCorrectionVisibility = Convert.ToBoolean(profileParams.bHECExist)
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;
        }

        /// <summary>
        /// Must run before imaging starts for the user's choices to reach the engine; does nothing
        /// when no profile is selected.
        /// </summary>
        public void SetProfileParameters()
        {
            if (CurrentImagingProfile == null) return;
            TProfileParams profileParams;
            // Reads the profile's current parameters first so that fields the profile does not
            // support keep their existing values.
            CurrentImagingProfile.GetParams(out profileParams);
            // set properties from user input

            if (Convert.ToBoolean(profileParams.bDpmHighPrecisionExist))
                profileParams.bDpmHighPrecision = DPMHighPrecision;

            // The DPM speed is stored as the position of CurrentSpeed within SpeedsCollection.
            if (Convert.ToBoolean(profileParams.bDpmSpeedExist))
                profileParams.nDpmSpeed = SpeedsCollection.IndexOf(CurrentSpeed);

            if (Convert.ToBoolean(profileParams.bHECExist))
                profileParams.bHEC = HardwareErrorCorrection;

            if (Convert.ToBoolean(profileParams.bRetriesExist))
                profileParams.nRetries = NumberOfRetries;

            // Retry logic is written whatever the profile reports: 1 when bad blocks are not
            // skipped, otherwise 2 plus the mode, e.g. SkipBadBlocksMode 1 gives nRetryLogic 3.
            if (SkipBadBlocks)
                profileParams.nRetryLogic = 2 + SkipBadBlocksMode;
            else
                profileParams.nRetryLogic = 1;

            if (Convert.ToBoolean(profileParams.bSubchannelExist))
                profileParams.nSubchannel = CurrentSubChanelMode;
            // write updated parameter  back to profile
            CurrentImagingProfile.SetParams(profileParams);
        }
        #endregion

        #region --> Model extension

        /// <summary>
        /// Called on every image type change; it resets the per-format options to defaults, so
        /// compression, media lock, exclusive open and password are cleared even when the format
        /// stays MDX-like.
        /// </summary>
        private void RefreshIsEnabledForAdvancedControls()
        {
            // MDX and MDS both support compression, media lock, exclusive open, profiles and
            // passwords; this branch leaves split handling to the checks below.
            if ((CurrentImageType.Value == ImageType.MDX) || (CurrentImageType.Value == ImageType.MDS))
            {
                CompressImageEnabled = true;
                CompressImage = 0;
                LockMediaEnabled = true;
                LockMedia = 0;
                OpenDeviceExclusiveEnabled = true;
                OpenDeviceExclusive = 0;
                ProfilesEnabled = true;
                IsSetPasswordEnabled = true;
                IsSetPasswordChecked = false;

            }
            else
            {
                // Any other format, i.e. ISO or APE, disables all advanced options and clears
                // split.
                CompressImageEnabled = false;
                CompressImage = 0;
                LockMediaEnabled = false;
                LockMedia = 0;
                OpenDeviceExclusiveEnabled = false;
                OpenDeviceExclusive = 0;
                ProfilesEnabled = false;
                IsSetPasswordEnabled = false;
                IsSetPasswordChecked = false;
                IsSplitFileEnabled = false;
                IsSplitFileChecked = false;

            }

            // Only MDS may be split; its checkbox state is left as it was, so a split choice
            // loaded from settings survives.
            if (CurrentImageType.Value == ImageType.MDS)
            {
                IsSplitFileEnabled = true;
            }

            // MDX never splits, so split is disabled and unchecked even if settings asked for it.
            if (CurrentImageType.Value == ImageType.MDX)
            {
                IsSplitFileEnabled = false;
                IsSplitFileChecked = false;
            }

        }

        public void RefreshExtension()
        {
            // Adds the extension when missing or replaces an existing one, e.g. a path ending in
            // .mdx becomes .iso after ISO is chosen.
            ImagePath = EngineHelper.AddChangeExtension(ImagePath, CurrentImageTypeStr);
        }

        public string CurrentImageTypeStr
        {
            get
            {
                // With no type chosen yet the page behaves as MDX, which is also the first entry
                // in AvailableImageTypes.
                if (CurrentImageType == null) return "mdx";
                switch (CurrentImageType.Value)
                {
                    case ImageType.APE:
                        return "ape";
                    case ImageType.ISO:
                        return "iso";
                    case ImageType.MDS:
                        return "mds";
                    default:
                        return "mdx";
                }
            }
        }

        private ObservableCollection<ViewModelItem<ImageType>> _availableImageTypes;
        /// <summary>
        /// Built on first access; the build also selects the first type, which runs the full
        /// per-format refresh.
        /// </summary>
        public ObservableCollection<ViewModelItem<ImageType>> AvailableImageTypes
        {
            get
            {
                if (_availableImageTypes == null)
                {
                    CreateAvailableImageTypes();
                }
                return _availableImageTypes;
            }
        }

        private void CreateAvailableImageTypes()
        {
            // Clear below lets this method rebuild the list for a different device without
            // replacing the collection the view is bound to.
            if (_availableImageTypes == null) _availableImageTypes = new ObservableCollection<ViewModelItem<ImageType>>();

            _availableImageTypes.Clear();
            _availableImageTypes.Add(new ViewModelItem<ImageType>("MDX", ImageType.MDX));
            _availableImageTypes.Add(new ViewModelItem<ImageType>("MDS", ImageType.MDS));
            // Only device info 0 of the current device is checked: an audio CD offers APE, any
            // other disc offers ISO, never both.
            if (CurrentPhysicalDevice != null && EngineHelper.IsAudioCD(CurrentPhysicalDevice.Value.GetDeviceInfo(0)))
            {
                _availableImageTypes.Add(new ViewModelItem<ImageType>("APE", ImageType.APE));
            }
            else
            {
                _availableImageTypes.Add(new ViewModelItem<ImageType>("ISO", ImageType.ISO));
            }
            // Selecting the first entry (always MDX) runs the CurrentImageType setter and so the
            // control refresh and extension update.
            CurrentImageType = _availableImageTypes.ElementAt(0);
        }

        private ViewModelItem<ImageType> _currentImageType;

        public ViewModelItem<ImageType> CurrentImageType
        {
            get
            {
                return _currentImageType;
            }
            set
            {
                if (_currentImageType == value) return;
                // Order matters: the field is set before the refreshes, since both read
                // CurrentImageType.
                _currentImageType = value;
                OnPropertyChanged("CurrentImageType");
                OnPropertyChanged("CurrentImageTypeStr");
                // Options are reset before the extension is changed, so ImagePath always matches
                // the format whose options are shown.
                RefreshIsEnabledForAdvancedControls();
                RefreshExtension();
            }
        }

        private ObservableCollection<ViewModelItem<Int32>> _availiableSubChannels;

        /// <summary>
        /// Built once; the items' int values 0, 1 and 2 are what CurrentSubChanelMode holds and
        /// what SetProfileParameters passes to nSubchannel.
        /// </summary>
        public ObservableCollection<ViewModelItem<Int32>> AvailiableSubChannels
        {
            get
            {
                if (_availiableSubChannels == null)
                {
                    _availiableSubChannels = new ObservableCollection<ViewModelItem<int>>();
                    _availiableSubChannels.Add(new ViewModelItem<int>(4403, 0));
                    _availiableSubChannels.Add(new ViewModelItem<int>(4433, 1));
                    _availiableSubChannels.Add(new ViewModelItem<int>(4434, 2));
                }
                return _availiableSubChannels;
            }
        }

        private ObservableCollection<ViewModelItem<Int32>> _ignoreModeList;

        /// <summary>
        /// Built once with two items whose int values are 0 and 1, matching the range of
        /// CurrentIgnoreErrorsMode.
        /// </summary>
        public ObservableCollection<ViewModelItem<Int32>> IgnoreModeList
        {
            get
            {
                if (_ignoreModeList == null)
                {
                    _ignoreModeList = new ObservableCollection<ViewModelItem<int>>();
                    _ignoreModeList.Add(new ViewModelItem<int>(5202, 0));
                    _ignoreModeList.Add(new ViewModelItem<int>(5203, 1));
                }
                return _ignoreModeList;
            }
        }

        #endregion
    }
}
