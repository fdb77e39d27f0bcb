/*
 * View models for two WPF dialogs: one edits the mount settings of an existing VirtualDevice, the
 * other holds the settings chosen for an image-catalog item. DeviceParametersDialogVM is built
 * around a device and filled by OnLoaded, which refreshes the device manager and copies letter,
 * mount folder, source, type and flags into bindable properties. CanApply validates the dialog on
 * every read of IsApplyEnabled, and ApplyCommand writes back only the settings that differ before
 * raising OnClose. CanApply also drives the error block: it sets ErrorText and ErrorDescription,
 * whose change handlers raise the dependent visibility properties, and ErrorMessageImage, which
 * selects the icon and text color. ImagePropertiesDialogVM has no device; its Fill methods build
 * the dropdowns, and two methods convert its VHD flags to and from a bit mask.
 */
using JalraLia.NET.Common.Localization;
using DotNetCommon.App;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using ElriNex;
using JalraLia.NET.Common.Utils.Clases;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ObneVik.ViewModel.SecondaryWindows
{
    /// <summary>
    /// Every setter below returns early when the value is unchanged, then raises notifications for
    /// its own name and for each computed property that reads it. Computed properties such as
    /// IsApplyEnabled and the Visibility getters have no backing fields, so bindings re-evaluate
    /// them only when one of those names is raised.
    /// </summary>
    class DeviceParametersDialogVM : NotifyPropertyChangedObject
    {
        #region Public fields

        /// <summary>
        /// The not-set dropdown entry, whose value '-' is what Apply passes to SetDeviceLetter when
        /// no letter is wanted. FillDriveLetters recreates it on each call and selects it when the
        /// device currently reports '-'.
        /// </summary>
        DotNetCommon.ViewModel.Base.ViewModelItem<Char> _notsetitem;
        /// <summary>
        /// Backing field of IsAttachSupported; assigning it directly skips the notifications the
        /// property raises.
        /// </summary>
        public bool isAttachSupported;

        #endregion

        #region Private fields
        private bool _isWorkAfterEject;
        private string _imagePath;
        private string _mountFolderPath;
        private bool _mountToFolder;
        private EDeviceType _deviceType;
        private bool _mountToLetter;
        private RelayCommand _applyCommand;
        private ViewModelItem<char> _currentDeviceLetter;
        private SortableObservableCollection<ViewModelItem<char>> _lettersCollection;
        private ObservableCollection<ViewModelItem<int>> _attachPriorityCollection;
        private ObservableCollection<ViewModelItem<string>> _physDevicesCollection;
        private ViewModelItem<int> _currentAttachPriority;
        private ViewModelItem<string> _currentPhysDevice;
        private ObservableCollection<ViewModelItem<int>> _dvdRegionCollection;
        private ViewModelItem<int> _currentDvdRegion;
        /// <summary>
        /// Primary error text. Its PropertyChanged handler, attached in the constructor, raises
        /// ErrorText and ErrorIcoVisibility and clears ErrorDescription.
        /// </summary>
        private Localizable _errorText;
        #endregion

        #region Public Properties

        /// <summary>
        /// Besides its own name, each mount setter raises IsApplyEnabled, so bindings rerun
        /// CanApply and refresh the error block after every change.
        /// </summary>
        public bool MountToFolder
        {
            get { return _mountToFolder; }
            set
            {
                if (_mountToFolder == value)
                    return;

                _mountToFolder = value;
                OnPropertyChanged("MountToFolder");
                OnPropertyChanged("IsApplyEnabled");
            }
        }
        public bool MountToLetter
        {
            get { return _mountToLetter; }
            set
            {
                if (_mountToLetter == value)
                    return;

                _mountToLetter = value;
                OnPropertyChanged("MountToLetter");
                OnPropertyChanged("IsApplyEnabled");
            }
        }

        public string MountFolderPath
        {
            get { return _mountFolderPath; }
            set
            {
                if (_mountFolderPath == value)
                    return;

                _mountFolderPath = value;
                OnPropertyChanged("MountFolderPath");
                OnPropertyChanged("IsApplyEnabled");
            }
        }

        /// <summary>
        /// DeviceType feeds the enODD and enHDD tests in the visibility and enablement getters
        /// below, so its setter raises each of those dependents.
        /// </summary>
        public EDeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (_deviceType == value)
                    return;

                _deviceType = value;
                OnPropertyChanged("IsAttachSupported");
                OnPropertyChanged("VisibilityAttaching");
                OnPropertyChanged("VisibilityDvdRegion");
                OnPropertyChanged("DvdRegionIsEnabled");
                OnPropertyChanged("MountToFolderEnabled");
                OnPropertyChanged("MountToFolderVisibility");
                OnPropertyChanged("VisibilityWorkAfterEject");
            }
        }

        public bool IsAttachSupported
        {
            get { return isAttachSupported; }
            set
            {
                if (isAttachSupported == value)
                    return;

                isAttachSupported = value;
                OnPropertyChanged("IsAttachSupported");
                OnPropertyChanged("VisibilityAttaching");
                OnPropertyChanged("VisibilityDvdRegion");
                OnPropertyChanged("DvdRegionIsEnabled");
            }
        }

        public bool IsWorkAfterEject
        {
            get { return _isWorkAfterEject; }
            set
            {
                if (value == _isWorkAfterEject)
                    return;

                _isWorkAfterEject = value;
                OnPropertyChanged("IsWorkAfterEject");
            }
        }

        /// <summary>
        /// True only for an enODD device with attach support. For example, enHDD gives false
        /// whatever IsAttachSupported holds.
        /// </summary>
        public bool DvdRegionIsEnabled
        {
            get
            {
                if (DeviceType == EDeviceType.enODD && IsAttachSupported)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Tied to MountToFolderVisibility, so the folder option is enabled exactly when it is
        /// shown: for enHDD, or for enODD when Device.IsWritable is false. Device must already be
        /// set, because the getter dereferences it.
        /// </summary>
        public bool MountToFolderEnabled
        {
            get { return MountToFolderVisibility == Visibility.Visible; }
        }

        /// <summary>
        /// Constant true; this view model never disables the letter dropdown.
        /// </summary>
        public bool LettersEnabled
        {
            get { return true; }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (_imagePath == value)
                    return;
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        /// <summary>
        /// Computed on every read by CanApply, which also rewrites the error texts and icon.
        /// Reading this property therefore updates the error block as a side effect.
        /// </summary>
        public bool IsApplyEnabled
        {
            get { return CanApply(); }
        }

        public Visibility VisibilityAttaching
        {
            get { return IsAttachSupported ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility VisibilityDvdRegion
        {
            get { return DeviceType == EDeviceType.enODD ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Visible for enHDD, or for enODD that is not writable. For a writable enODD it is
        /// collapsed and VisibilityWorkAfterEject is visible instead, so the two never show
        /// together for the same device.
        /// </summary>
        public Visibility MountToFolderVisibility
        {
            get { return DeviceType == EDeviceType.enHDD || (DeviceType == EDeviceType.enODD && !Device.IsWritable) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility VisibilityWorkAfterEject
        {
            get { return DeviceType == EDeviceType.enODD && Device.IsWritable ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// Created lazily on first read and then reused. ApplyCanExecute always returns true, so
        /// the command never disables itself. The validity check lives in IsApplyEnabled, which the
        /// command does not consult.
        /// </summary>
        public ICommand ApplyCommand
        {
            get { return _applyCommand ?? (_applyCommand = new RelayCommand(Apply, ApplyCanExecute)); }
        }

        /// <summary>
        /// Translates the dialog state into device settings and writes only those that differ from
        /// the device's current values, so an unchanged dialog makes no setter calls. When folder
        /// mounting is off, the mount point becomes an empty string. When letter mounting is off or
        /// no letter is selected, the letter becomes '-'.
        /// </summary>
        void Apply()
        {
            string mountPoint = MountToFolder ? MountFolderPath : "";
            char letter = (MountToLetter && CurrentDeviceLetter != null) ? CurrentDeviceLetter.Value : '-';

            try
            {
                if (Device.DeviceLetter != letter)
                    Device.SetDeviceLetter(letter);
                if (Device.MountFolder != mountPoint)
                    Device.SetMountPoint(mountPoint);

                // The DVD region is written only when the device reports attach support and a
                // region item is selected; otherwise the dropdown's choice is ignored.
                if (Device.IsAttachSupported && CurrentDvdRegion != null && Device.DvdRegion != CurrentDvdRegion.Value)
                    Device.SetDVDRegion(CurrentDvdRegion.Value);

                if (Device.IsWorkAfterEject != IsWorkAfterEject)
                    Device.SetWorkAfterEject(IsWorkAfterEject);
            }
            catch (COMException e)
            {
                // A setting the device manager refuses (a letter another virtual drive holds) is
                // reported, and the dialog stays open to choose again.
                ObneVik.Utils.ErrorHandler.ProcessError(e.ErrorCode & 0xFFFF);
                return;
            }
            finally
            {
                // Runs after success and after a caught COMException alike. Because the writes
                // above run one after another, the device manager re-reads device info even when
                // only some settings were applied before the failure.
                BaseDSServiceApp.deviceManager.RefreshDevicesInfo();
            }
            // OnClose is invoked directly, so the owner must subscribe before Apply or OnLoaded
            // can reach this call.
            OnClose(this, new EventArgs());
        }

        bool ApplyCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Raised by Apply after every write succeeds, and by OnLoaded when the device service call
        /// fails. The sender is this view model and the args are empty.
        /// </summary>
        public event EventHandler OnClose;

        #region Для дропдаунов

        /// <summary>
        /// The selected entry of LettersCollection. Its setter raises IsApplyEnabled because
        /// CanApply shows the not-set warning when this holds '-'.
        /// </summary>
        public ViewModelItem<char> CurrentDeviceLetter
        {
            get
            {
                return _currentDeviceLetter;
            }
            set
            {
                if (_currentDeviceLetter == value)
                    return;
                _currentDeviceLetter = value;
                OnPropertyChanged("CurrentDeviceLetter");
                OnPropertyChanged("IsApplyEnabled");
            }
        }
        /// <summary>
        /// FillDriveLetters replaces this collection wholesale rather than clearing it, so bindings
        /// pick up the new instance through the change notification.
        /// </summary>
        public SortableObservableCollection<ViewModelItem<char>> LettersCollection
        {
            get
            {
                return _lettersCollection;
            }
            set
            {
                if (_lettersCollection == value)
                    return;
                _lettersCollection = value;
                OnPropertyChanged("LettersCollection");
            }
        }
        /// <summary>
        /// FillAttachPriority fills it with two entries whose values, 0 and 1, equal their indexes.
        /// Apply reads neither this collection nor CurrentAttachPriority.
        /// </summary>
        public ObservableCollection<ViewModelItem<int>> AttachPriorityCollection {
            get
            {
                return _attachPriorityCollection;
            }
            set
            {
                if (_attachPriorityCollection == value)
                    return;
                _attachPriorityCollection = value;
                OnPropertyChanged("AttachPriorityCollection");
            }
        }
        public ObservableCollection<ViewModelItem<string>> PhysDevicesCollection {
            get
            {
                return _physDevicesCollection;
            }
            set
            {
                if (_physDevicesCollection == value)
                    return;
                _physDevicesCollection = value;
                OnPropertyChanged("PhysDevicesCollection");
            }
        }
        public ViewModelItem<int> CurrentAttachPriority
        {
            get
            {
                return _currentAttachPriority;
            }
            set
            {
                if (_currentAttachPriority == value)
                    return;
                _currentAttachPriority = value;
                OnPropertyChanged("CurrentAttachPriority");
            }
        }
        public ViewModelItem<string> CurrentPhysDevice
        {
            get
            {
                return _currentPhysDevice;
            }
            set
            {
                if (_currentPhysDevice == value)
                    return;
                _currentPhysDevice = value;
                OnPropertyChanged("CurrentPhysDevice");
            }
        }

        #region RegionCollections

        /// <summary>
        /// FillDvdRegions rebuilds it with a not-set entry of value 0, followed by regions 1
        /// through 8.
        /// </summary>
        public ObservableCollection<ViewModelItem<int>> DvdRegionCollection
        {
            get
            {
                return _dvdRegionCollection;
            }
            set
            {
                if (_dvdRegionCollection == value)
                    return;
                _dvdRegionCollection = value;
                OnPropertyChanged("DvdRegionCollection");
            }
        }
        #endregion

        /// <summary>
        /// Read by Apply, which writes its Value to the device when attach is supported.
        /// </summary>
        public ViewModelItem<int> CurrentDvdRegion
        {
            get
            {
                return _currentDvdRegion;
            }
            set
            {
                if (_currentDvdRegion == value)
                    return;
                _currentDvdRegion = value;
                OnPropertyChanged("CurrentDvdRegion");
            }
        }

        #endregion
        #endregion
        #region ErrorInfo

        /// <summary>
        /// The icon starts as Warning; CanApply switches it to None when validation passes without
        /// a warning.
        /// </summary>
        private MessageBoxImage _errorMessageImage = MessageBoxImage.Warning;
        /// <summary>
        /// Initial text color. IcoErrorBlock overwrites it on each read when the image is one of
        /// its four handled values.
        /// </summary>
        private Brush _errorTextColor = Brushes.Red;
        private Localizable _errorDescription = new Localizable();

        /// <summary>
        /// Only stores the device and wires the two error texts. The dropdowns and current values
        /// stay empty until OnLoaded runs.
        /// </summary>
        public DeviceParametersDialogVM(VirtualDevice device)
        {
            Device = device;
            _errorText = new Localizable();
            // A change reported as TranslationId clears ErrorDescription and returns without
            // raising anything; this is how CanApply's final TranslationId = 0 also empties the
            // description. Any other change of ErrorText raises ErrorText and ErrorIcoVisibility.
            _errorText.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "TranslationId")
                {
                    ErrorDescription.TranslationId = 0;
                    return;
                }

                OnPropertyChanged("ErrorText");
                OnPropertyChanged("ErrorIcoVisibility");
            };
            _errorDescription = new Localizable();
            // Any change of the description raises its own name and ErrorDescriptionVisibility,
            // whose value depends on whether TranslationName is null.
            _errorDescription.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged("ErrorDescription");
                OnPropertyChanged("ErrorDescriptionVisibility");
            };
            // Letter mounting is on by default, and OnLoaded does not change it. Apply therefore
            // sends the selected letter unless the view clears this flag.
            MountToLetter = true;
        }
        #endregion
        #region AdditionalFillingMethods

        /// <summary>
        /// Builds the letter dropdown: the not-set entry first, then the device's current letter if
        /// one is given, then each free letter after both the first logical drive's letter and B.
        /// Example: drives C:\ and E:\ give lastDrive 'C', so D and F through Z are added while C
        /// and E are skipped. The default '\0' means no current letter, so nothing is preselected
        /// and CurrentDeviceLetter becomes null.
        /// </summary>
        public void FillDriveLetters(char currentLetter = '\0')
        {
            string[] logicDrives = Environment.GetLogicalDrives();
            // Only the first character of the first entry is used, so the lower bound depends on
            // which drive GetLogicalDrives lists first.
            char lastDrive = logicDrives[0][0];
            LettersCollection = new SortableObservableCollection<ViewModelItem<char>>();
            _notsetitem = new ViewModelItem<char>(DTLocalization.GetString(Localizations.LBL_SETTINGSNOTSET), '-');
            LettersCollection.Add(_notsetitem);

            ViewModelItem<char> current = null;

            if (currentLetter != '\0')
            {
                if (currentLetter == '-')
                    current = _notsetitem;
                else
                {
                    // Added explicitly so the device's own letter can be selected even when the
                    // scan below excludes it as an existing drive.
                    current = new ViewModelItem<char>(currentLetter.ToString() + ":", currentLetter);
                    LettersCollection.Add(current);
                }
            }

            for (int i = 0; i < 26; i++)
            {
                // 65 is 'A', so c runs from 'A' to 'Z'. The comparison with lastDrive compares
                // character codes, and c > 66 skips A and B.
                int c = 65 + i;
                if ((c > lastDrive) && (c > 66))
                {
                    char f = (char)c;
                    // Turns the code into a one-character string so it can be matched against
                    // GetLogicalDrives entries, which have the form "X:\".
                    string cc = Char.ConvertFromUtf32(f);
                    if (!logicDrives.Contains(cc + ":\\"))
                    {
                        LettersCollection.Add(new ViewModelItem<char>(cc + ":", f));
                    }
                }
            }
            // Assigned last, so the notification fires only after the collection is complete; it
            // is null when no currentLetter was given.
            CurrentDeviceLetter = current;
        }

        /// <summary>
        /// currentPriority must be 0 or 1, because it is used directly as an index into the two
        /// entries.
        /// </summary>
        public void FillAttachPriority(int currentPriority)
        {
            AttachPriorityCollection = new ObservableCollection<ViewModelItem<int>>();
            AttachPriorityCollection.Add(new ViewModelItem<int>(DTLocalization.GetString(Localizations.LBL_SETTINGSAPBYREGISTRATION), 0));
            AttachPriorityCollection.Add(new ViewModelItem<int>(DTLocalization.GetString(Localizations.LBL_SETTINGSAPBYSETTINGS), 1));

            // On an OS reporting major version 10, the passed priority is ignored and the second
            // entry (value 1) is always selected.
            if (Environment.OSVersion.Version.Major == 10)
            {
                CurrentAttachPriority = AttachPriorityCollection[1];
                return;
            }

            CurrentAttachPriority = AttachPriorityCollection[currentPriority];
        }

        /// <summary>
        /// Each call replaces the collection but keeps an existing CurrentDvdRegion, so only the
        /// first call takes the selection from currentDvdregion. Example: a first call with 3
        /// selects the entry "3". A value outside 0 to 8 matches nothing and leaves the selection
        /// null.
        /// </summary>
        public void FillDvdRegions(int currentDvdregion)
        {
            DvdRegionCollection = new ObservableCollection<ViewModelItem<int>>();

            DvdRegionCollection.Add(new ViewModelItem<int>(DTLocalization.GetString(Localizations.LBL_SETTINGSNOTSET), 0));

            for (int i = 1; i < 9; i++)
                DvdRegionCollection.Add(new ViewModelItem<int>(i.ToString(), i));


            CurrentDvdRegion = CurrentDvdRegion ?? DvdRegionCollection.FirstOrDefault(region => region.Value == currentDvdregion);
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Validates the dialog and sets the error block as a side effect. The folder checks run in
        /// order: path present and valid, folder empty, not a UNC path, and not on a removable,
        /// network or CD-ROM drive. Each failing check sets a STR_ text pair with a Warning icon
        /// and returns false. A not-set letter alone warns but returns true, and passing every
        /// check clears the texts.
        /// </summary>
        bool CanApply()
        {
            if (MountToFolder)
            {
                // A non-null result from ValidateExistingDirectoryPath counts as a failure, the
                // same as a null or blank path.
                if (MountFolderPath == null || MountFolderPath.Trim() == "" ||
                    Validators.ValidateExistingDirectoryPath(MountFolderPath) != null)
                {
                    ErrorText.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYNOTEXISTS;
                    ErrorDescription.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYNOTEXISTSDEVPANEL;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }
                // Anything thrown in this block lands in the catch and is reported as a wrongly
                // selected folder. Examples are an unreadable folder, or a path shorter than two
                // characters or than a drive name reaching Substring.
                try
                {
                    // Any file or subfolder in the chosen folder rejects it.
                    if (Directory.EnumerateFileSystemEntries(MountFolderPath).Any())
                    {
                        ErrorText.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYNOTEMPTY;
                        ErrorDescription.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYNOTEMPTYDEVPANEL;
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }
                    // A path starting with two backslashes is a UNC network path and is rejected.
                    if (MountFolderPath.Substring(0, 2) == @"\\")
                    {
                        ErrorText.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYWRONGSELECTED;
                        ErrorDescription.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYWRONGSELECTEDDEVPANEL;
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }
                    string mountFolder = MountFolderPath.ToLower();
                    var drives = DriveInfo.GetDrives();
                    foreach (var drive in drives)
                    {
                        // A case-insensitive prefix test against each drive root. For example,
                        // "D:\Mount" lowers to "d:\mount" and matches drive "D:\", whose lowered
                        // name is "d:\".
                        if(mountFolder.Substring(0,drive.Name.Length) == drive.Name.ToLower())
                        {
                            if (drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Network || drive.DriveType == DriveType.CDRom)
                            {
                                ErrorText.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYWRONGSELECTED;
                                ErrorDescription.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYWRONGSELECTEDDEVPANEL;
                                ErrorMessageImage = MessageBoxImage.Warning;
                                return false;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    ErrorText.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYWRONGSELECTED;
                    ErrorDescription.TranslationName = Localizations.STR_FIELD_REQUIREDDIRECTORYWRONGSELECTEDDEVPANEL;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }
            }
            // This case only warns. With letter '-' and no folder mount, Apply would send '-' and
            // an empty mount point, so the texts are set yet Apply stays enabled.
            if (CurrentDeviceLetter != null && CurrentDeviceLetter.Value == '-')
            {
                if (!MountToFolder)
                {
                    ErrorText.TranslationName = Localizations.STR_MOUNT_NOTSETWARNING;
                    ErrorDescription.TranslationName = Localizations.STR_MOUNT_NOTSETWARNINGDEVPANEL;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return true;
                }
            }

            // Resetting TranslationId also clears ErrorDescription through the handler set in the
            // constructor, and None makes IcoErrorBlock return null.
            ErrorText.TranslationId = 0;
            ErrorMessageImage = MessageBoxImage.None;
            return true;
        }

        #endregion
        #region Общие методы управления ошибками

        /// <summary>
        /// Setting ErrorTextColor inside the getter keeps the text color in step with the icon. In
        /// WPF, Warning shares its value with Exclamation, so it gets the orange warning icon. None
        /// and any other value return null and leave the color unchanged.
        /// </summary>
        public ImageSource IcoErrorBlock
        {
            get
            {
                switch (ErrorMessageImage)
                {
                    case MessageBoxImage.Asterisk:
                        ErrorTextColor = Brushes.Black;
                        return Application.Current.TryFindResource("IcoInformation") as ImageSource;
                    case MessageBoxImage.Hand:
                        ErrorTextColor = Brushes.Red;
                        return Application.Current.TryFindResource("IcoError") as ImageSource;
                    case MessageBoxImage.Exclamation:
                        ErrorTextColor = Brushes.Orange;
                        return Application.Current.TryFindResource("IcoWarning") as ImageSource;
                    case MessageBoxImage.Question:
                        ErrorTextColor = Brushes.Black;
                        return Application.Current.TryFindResource("IcoQuestion") as ImageSource;
                }
                return null;
            }
        }

        /// <summary>
        /// Raising IcoErrorBlock makes the bound icon getter run, and that getter also sets
        /// ErrorTextColor. The ErrorTextColor notification then lets the color binding read the
        /// result.
        /// </summary>
        public MessageBoxImage ErrorMessageImage
        {
            get { return _errorMessageImage; }
            set
            {
                if (_errorMessageImage == value)
                    return;
                _errorMessageImage = value;
                OnPropertyChanged("ErrorMessageImage");
                OnPropertyChanged("IcoErrorBlock");
                OnPropertyChanged("ErrorTextColor");
            }
        }

        public Brush ErrorTextColor
        {
            get { return _errorTextColor; }
            set
            {
                if (_errorTextColor == value)
                    return;
                _errorTextColor = value;
                OnPropertyChanged("ErrorTextColor");
            }
        }

        /// <summary>
        /// Hidden keeps the icon's layout space when there is no text, unlike
        /// ErrorDescriptionVisibility, which collapses.
        /// </summary>
        public Visibility ErrorIcoVisibility
        {
            get
            {
                return (ErrorText.TranslationName != null) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Localizable ErrorText
        {
            get { return _errorText; }
        }

        public Localizable ErrorDescription
        {
            get { return _errorDescription; }
        }

        public Visibility ErrorDescriptionVisibility
        {
            get
            {
                return (ErrorDescription.TranslationName == null) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Required by Apply, OnLoaded and the device-based visibility getters; the constructor
        /// sets it.
        /// </summary>
        public VirtualDevice Device { get; set; }

        /// <summary>
        /// Must run before the dialog is used. It refreshes device info; if that throws
        /// COMException, it reports the service stopped and closes the dialog without filling
        /// anything. Otherwise it copies the device state into the properties and fills the letter
        /// and DVD region dropdowns.
        /// </summary>
        public void OnLoaded()
        {
            try
            {
                BaseDSServiceApp.deviceManager.RefreshDevicesInfo();
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
                OnClose(this, new EventArgs());
                return;
            }

            char currentLetter = Device.DeviceLetter;
            string mountFolder = Device.MountFolder;

            // A null or empty mount folder means folder mounting is off.
            if (string.IsNullOrEmpty(mountFolder))
            {
                MountFolderPath = string.Empty;
                MountToFolder = false;
            }
            else
            {
                MountFolderPath = mountFolder;
                MountToFolder = true;
            }

            // Called after the mount fields are set. Its CurrentDeviceLetter assignment raises
            // IsApplyEnabled, so CanApply sees the loaded folder state.
            FillDriveLetters(currentLetter);

            string source = Device.Source;

            // A source starting with "RamDisc:" is shown as "RAM Disc"; the length check keeps
            // Substring from throwing on shorter strings.
            if (source.Length >= 8)
                if (source.Substring(0, 8) == "RamDisc:")
                    source = "RAM Disc";


            ImagePath = source;
            // IsAttachSupported is set before DeviceType; both setters raise DvdRegionIsEnabled,
            // which needs both values.
            IsAttachSupported = Device.IsAttachSupported;
            DeviceType = Device.Type;

            IsWorkAfterEject = Device.IsWorkAfterEject;

            // The DVD region comes last, and FillDvdRegions picks the device's region only when
            // nothing is selected yet.
            FillDvdRegions(Device.DvdRegion);
        }
        #endregion
    }

    /// <summary>
    /// Holds an image-catalog item's settings: emulation type, drive letter or folder, VHD flags
    /// and DVD region. It has no device or apply logic. Its values are filled through the Fill
    /// methods and SetVHDParamsFromMask, then read back from the properties and
    /// GetVHDParamsFromMask.
    /// </summary>
    public class ImagePropertiesDialogVM : NotifyPropertyChangedObject
    {
        #region Private fields
        private bool _mountToFolderIsChecked;
        private string _mountFolderPath;
        /// <summary>
        /// FillEmulationTypes and FillDriveLetters append to these two initialized collections
        /// rather than replacing them.
        /// </summary>
        private ObservableCollection<ViewModelItem<TDeviceEmulationType>> _deviceEmulationTypes = new ObservableCollection<ViewModelItem<TDeviceEmulationType>>();
        private ObservableCollection<ViewModelItem<string>> _drivesCollection = new ObservableCollection<ViewModelItem<string>>();
        private ViewModelItem<TDeviceEmulationType> _currentEmulationType;
        private ViewModelItem<string> _currentDrive;
        private ObneVik.ViewModel.ImageCatalog.Items.ICItem _iCItem;
        private bool _writableVHD;
        private bool _readOnlyVHD;
        private bool _removableVHD;
        private bool _fixedVHD;
        private ObservableCollection<ViewModelItem<int>> _dvdRegionCollection;
        private ViewModelItem<int> _currentDvdRegion;
        #endregion

        #region Public properties

        public ViewModelItem<TDeviceEmulationType> CurrentEmulationType
        {
            get { return _currentEmulationType; }
            set
            {
                if (_currentEmulationType == value)
                    return;

                _currentEmulationType = value;
                OnPropertyChanged("CurrentEmulationType");
            }
        }

        public ObservableCollection<ViewModelItem<TDeviceEmulationType>> DeviceEmulationTypes
        {
            get { return _deviceEmulationTypes; }
            set
            {
                if (_deviceEmulationTypes == value)
                    return;

                _deviceEmulationTypes = value;
                OnPropertyChanged("DeviceEmulationTypes");
            }
        }

        /// <summary>
        /// Its setter raises both mount-to-folder names, because both derive from whether the "-"
        /// entry is selected.
        /// </summary>
        public ViewModelItem<string> CurrentDrive
        {
            get { return _currentDrive; }
            set
            {
                if (_currentDrive == value)
                    return;

                _currentDrive = value;
                OnPropertyChanged("CurrentDrive");
                OnPropertyChanged("MountToFolderIsEnabled");
                OnPropertyChanged("MountToFolderIsChecked");
            }
        }

        public ObservableCollection<ViewModelItem<string>> DrivesCollection
        {
            get { return _drivesCollection; }
            set
            {
                if (_drivesCollection == value)
                    return;

                _drivesCollection = value;
                OnPropertyChanged("DrivesCollection");
            }
        }

        /// <summary>
        /// Disabled only when the not-set "-" entry is chosen; a null selection keeps it enabled.
        /// </summary>
        public bool MountToFolderIsEnabled
        {
            get { return (CurrentDrive == null || CurrentDrive.Value != "-"); }
        }
        /// <summary>
        /// Selecting "-" forces the getter to true regardless of the stored flag, so choosing no
        /// letter implies folder mounting. The setter changes only the stored flag, which shows
        /// again once another drive is picked.
        /// </summary>
        public bool MountToFolderIsChecked
        {
            get { return (CurrentDrive != null && CurrentDrive.Value == "-") || _mountToFolderIsChecked; }
            set
            {
                if (_mountToFolderIsChecked == value)
                    return;

                _mountToFolderIsChecked = value;
                OnPropertyChanged("MountToFolderIsChecked");
            }
        }
        public string MountFolderPath
        {
            get { return _mountFolderPath; }
            set
            {
                if (_mountFolderPath == value)
                    return;

                _mountFolderPath = value;
                OnPropertyChanged("MountFolderPath");
            }
        }

        /// <summary>
        /// Raises each Is flag and VHDControlsVisibility, since all of them are computed from the
        /// item.
        /// </summary>
        public ObneVik.ViewModel.ImageCatalog.Items.ICItem ICItem
        {
            get { return _iCItem; }
            set
            {
                if (_iCItem == value)
                    return;

                _iCItem = value;
                OnPropertyChanged("ICItem");
                OnPropertyChanged("IsVHD");
                OnPropertyChanged("IsTC");
                OnPropertyChanged("IsImage");
                OnPropertyChanged("IsHDD");
                OnPropertyChanged("VHDControlsVisibility");
            }
        }

        /// <summary>
        /// Each Is flag is false for a null item or one with an empty ImagePath; otherwise it
        /// mirrors the item's own flag.
        /// </summary>
        public bool IsVHD
        {
            get
            {
                return (ICItem != null && !string.IsNullOrEmpty(ICItem.ImagePath)) && ICItem.IsVHD;
            }
        }

        public bool IsTC
        {
            get
            {
                return (ICItem != null && !string.IsNullOrEmpty(ICItem.ImagePath)) && ICItem.IsTrueCrypt;
            }
        }

        public bool IsHDD
        {
            get
            {
                return (ICItem != null && !string.IsNullOrEmpty(ICItem.ImagePath)) && ICItem.IsHDD;
            }
        }

        /// <summary>
        /// Shown for VHD items and IsTrueCrypt items alike.
        /// </summary>
        public Visibility VHDControlsVisibility
        {
            get { return (IsVHD || IsTC)? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsImage
        {
            get
            {
                return (ICItem != null && !string.IsNullOrEmpty(ICItem.ImagePath)) && ICItem.IsImage;
            }
        }

        public bool WritableVHD
        {
            get { return _writableVHD; }
            set
            {
                if (_writableVHD == value)
                    return;

                _writableVHD = value;
                OnPropertyChanged("WritableVHD");
            }
        }
        public bool ReadOnlyVHD
        {
            get { return _readOnlyVHD; }
            set
            {
                if (_readOnlyVHD == value)
                    return;

                _readOnlyVHD = value;
                OnPropertyChanged("ReadOnlyVHD");
            }
        }
        public bool RemovableVHD
        {
            get { return _removableVHD; }
            set
            {
                if (_removableVHD == value)
                    return;

                _removableVHD = value;
                OnPropertyChanged("RemovableVHD");
            }
        }
        public bool FixedVHD
        {
            get { return _fixedVHD; }
            set
            {
                if (_fixedVHD == value)
                    return;

                _fixedVHD = value;
                OnPropertyChanged("FixedVHD");
            }
        }
        #endregion

        #region Filling Methods
        /// <summary>
        /// Adds three entries and selects the one matching emulationType; with the default argument
        /// that is etStandard.
        /// </summary>
        public void FillEmulationTypes(TDeviceEmulationType emulationType = TDeviceEmulationType.etStandard)
        {
            DeviceEmulationTypes.Add(new ViewModelItem<TDeviceEmulationType>(DTLocalization.GetString(Localizations.LBL_EMUL_STANDARD), TDeviceEmulationType.etStandard));
            DeviceEmulationTypes.Add(new ViewModelItem<TDeviceEmulationType>(DTLocalization.GetString(Localizations.LBL_EMUL_SCSI), TDeviceEmulationType.etSCSI));
            DeviceEmulationTypes.Add(new ViewModelItem<TDeviceEmulationType>(DTLocalization.GetString(Localizations.LBL_EMUL_IDE), TDeviceEmulationType.etIDE));
            CurrentEmulationType = DeviceEmulationTypes.FirstOrDefault(emul => emul.Value == emulationType);
        }

        /// <summary>
        /// Adds a not-connected entry with value "", then letters D through Z with values such as
        /// "D:\", then a not-set entry with value "-". currentLetter must use the same "X:\" form
        /// to be preselected; the default "" selects the not-connected entry.
        /// </summary>
        public void FillDriveLetters(string currentLetter = "")
        {
            string[] logicDrives = Environment.GetLogicalDrives();

            DrivesCollection.Add(new ViewModelItem<string>(DTLocalization.GetString(Localizations.LBL_E_NOTCONNECTED), ""));

            for (int i = 0; i < 26; i++)
            {
                int c = 65 + i;
                if ((c > 67) && (c > 66))
                {

                    char f = (char)c;
                    string cc = Char.ConvertFromUtf32(f);
                    DrivesCollection.Add(new ViewModelItem<string>(cc + ":", cc + ":\\"));
                }
            }
            DrivesCollection.Add(new ViewModelItem<string>(DTLocalization.GetString(Localizations.LBL_SETTINGSNOTSET), "-"));
            CurrentDrive = DrivesCollection.FirstOrDefault(drive => drive.Value == currentLetter);
        }

        /// <summary>
        /// Bit value 2 sets FixedVHD and bit value 1 sets ReadOnlyVHD, each paired with its
        /// opposite flag. Example: 3 gives fixed and read-only, 2 gives fixed and writable, and 0
        /// gives removable and writable. Other bits are ignored.
        /// </summary>
        public void SetVHDParamsFromMask(int bitMask)
        {
            FixedVHD = (bitMask & 2) > 0;
            RemovableVHD = !FixedVHD;
            ReadOnlyVHD = (bitMask & 1) > 0;
            WritableVHD = !ReadOnlyVHD;
        }

        /// <summary>
        /// The inverse of SetVHDParamsFromMask over those two bits only. For example, FixedVHD true
        /// and ReadOnlyVHD false give 2; RemovableVHD and WritableVHD are not read.
        /// </summary>
        public int GetVHDParamsFromMask()
        {
            var fixedFlag = FixedVHD ? 2 : 0;
            var readOnlyFlag = ReadOnlyVHD ? 1 : 0;
            return (fixedFlag | readOnlyFlag);
        }

        public ObservableCollection<ViewModelItem<int>> DvdRegionCollection
        {
            get { return _dvdRegionCollection; }
            set
            {
                if (_dvdRegionCollection == value)
                    return;

                _dvdRegionCollection = value;
                OnPropertyChanged("DvdRegionCollection");
            }
        }

        public ViewModelItem<int> CurrentDvdRegion
        {
            get { return _currentDvdRegion; }
            set
            {
                if (_currentDvdRegion == value)
                    return;

                _currentDvdRegion = value;
                OnPropertyChanged("CurrentDvdRegion");
            }
        }

        /// <summary>
        /// Follows the same rule as the device dialog: the collection is rebuilt on each call but
        /// an existing selection is kept. The default 0 therefore picks the not-set entry only on
        /// the first call.
        /// </summary>
        public void FillDvdRegions(int currentDvdregion = 0)
        {
            DvdRegionCollection = new ObservableCollection<ViewModelItem<int>>();

            DvdRegionCollection.Add(new ViewModelItem<int>(DTLocalization.GetString(Localizations.LBL_SETTINGSNOTSET), 0));

            for (int i = 1; i < 9; i++)
                DvdRegionCollection.Add(new ViewModelItem<int>(i.ToString(), i));


            CurrentDvdRegion = CurrentDvdRegion ?? DvdRegionCollection.FirstOrDefault(region => region.Value == currentDvdregion);
        }
        #endregion
    }

    /// <summary>
    /// Names of the texts the two dialogs show. Their numeric ids are in no file of the repo, so they are looked up
    /// by name (DTLocalization.GetString(Enum)).
    /// </summary>
    public enum Localizations
    {
        /// <summary>
        /// The text of each not-set entry: the '-' letter, the "-" drive and DVD region 0.
        /// </summary>
        LBL_SETTINGSNOTSET,
        LBL_SETTINGSAPBYREGISTRATION,
        LBL_SETTINGSAPBYSETTINGS,
        LBL_EMUL_STANDARD,
        LBL_EMUL_SCSI,
        LBL_EMUL_IDE,
        LBL_E_NOTCONNECTED,
        /// <summary>
        /// CanApply sets each STR_ pair together: the plain name goes to ErrorText and the DEVPANEL
        /// name to ErrorDescription.
        /// </summary>
        STR_FIELD_REQUIREDDIRECTORYNOTEXISTS,
        STR_FIELD_REQUIREDDIRECTORYNOTEXISTSDEVPANEL,
        STR_FIELD_REQUIREDDIRECTORYNOTEMPTY,
        STR_FIELD_REQUIREDDIRECTORYNOTEMPTYDEVPANEL,
        STR_FIELD_REQUIREDDIRECTORYWRONGSELECTED,
        STR_FIELD_REQUIREDDIRECTORYWRONGSELECTEDDEVPANEL,
        STR_MOUNT_NOTSETWARNING,
        STR_MOUNT_NOTSETWARNINGDEVPANEL
    }
}
