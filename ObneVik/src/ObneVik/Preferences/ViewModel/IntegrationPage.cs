/*
 * Backs the Integration preferences page, covering file associations for image and archive types
 * plus four shell-extension options. InitValues loads the shell flags from Settings and snapshots
 * the extension check states as a baseline. If the "win-integration" feature is not activated, it
 * turns the shell extensions off and disables their registration. IsAnyOptionChanged and
 * NeedUacToApply compare the page state with that baseline, the engine's file associations and the
 * live shell-extension state. Apply pushes associations through BaseApp.AdminOperationsDecider,
 * saves changed flags, requests a registration check and reloads through InitValues, while a
 * ListChanged handler on the extension list reports edits and updates the select-all label.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using EngineLib;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Localization;
using System.Windows;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Preferences.ViewModel.Base;
using ObneVik.Preferences.View;
using DotNetCommon;
using System.Windows.Controls;
using DotNetCommon.ViewModel;
using UacHelper.SharedClasses;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ObneVik.Utils;

namespace ObneVik.Preferences.ViewModel
{
    public sealed partial class IntegrationPage : PreferencesBasePage
    {
        #region Members

        private bool _shellMountTC;
        private bool _shellMountTCOld;
        private bool _shellMount;
        private bool _shellMountOld;
        private bool _shellEditBurn;
        private bool _shellEditBurnOld;
        private bool _shellDevices;
        private bool _shellDevicesOld;
        /// <summary>
        /// Set by any write to EnableShellExtensions, including the internal writes in InitValues
        /// and Apply; Apply stores ShellExtensionsChanged as true when it is set and then clears
        /// it.
        /// </summary>
        private bool _enableShellExtensionsChanged;
        /// <summary>
        /// InitValues sets this true, then false when the "win-integration" feature is not
        /// activated.
        /// </summary>
        private bool _enabledShellExtensionsOption;
        /// <summary>
        /// Value of EnableShellExtensions right after the flags are loaded, taken before the
        /// feature check can turn them off.
        /// </summary>
        private bool _enableShellExtensionsOld;

        #endregion Members
 
        /// <summary>
        /// Created anew by each InitValues and then changed in place by the ListChanged handler;
        /// its TranslationId is 5086 while every extension is checked and 5085 otherwise.
        /// </summary>
        private Localizable _checkAllLocalizable;
        public Localizable CheckAllLocalizable
        {
            get
            {
                return _checkAllLocalizable;
            }
        }
        /// <summary>
        /// True only when every extension is checked; an empty list also yields true.
        /// </summary>
        public bool IsAllExtensionsChecked
        {
            get
            {
                foreach (var imgExt in ImageExtensions)
                {
                    if (!imgExt.Checked)
                        return false;
                }
                return true;
            }
        }
        private RelayCommand _selectUnselectAllCommand;
        public ICommand SelectUnselectAllCommand
        {
            get
            {
                return _selectUnselectAllCommand ??
                    (_selectUnselectAllCommand = new RelayCommand(SelectUnselectAll));
            }
        }
        /// <summary>
        /// Works as a bulk toggle: if all extensions are checked it unchecks them all, otherwise it
        /// checks them all, so 3 of 22 checked ends with all 22 checked. The two notifications are
        /// raised explicitly for bindings to those properties.
        /// </summary>
        private void SelectUnselectAll()
        {
            var isAllChecked = IsAllExtensionsChecked;
            foreach (var imgExt in ImageExtensions)
            {
                imgExt.Checked = !isAllChecked;
            }
            OnPropertyChanged("IsAllExtensionsChecked");
            OnPropertyChanged("CheckAllLocalizable");
        }
        /// <summary>
        /// Created on first read by CreateImageExtensionList, which also attaches the ListChanged
        /// handler.
        /// </summary>
        public BindingList<ImageExtensionBase> ImageExtensions
        {
            get 
            {
                if (_imageExtensions == null)
                    CreateImageExtensionList();
                return _imageExtensions; 
            }
            set
            {
                _imageExtensions = value;
                OnPropertyChanged("ImageExtensions");
            }
        }
        
        /// <summary>
        /// Each shell flag setter also raises EnableShellExtensions, because that property is
        /// computed from all four flags.
        /// </summary>
        public bool ShellMountTC
        {
            get { return _shellMountTC; }
            set
            {
                if (value == _shellMountTC)
                { 
                    return;
                }
                _shellMountTC = value;

                OnPropertyChanged("ShellMountTC");
                OnPropertyChanged("EnableShellExtensions");
            }
        }
        public bool ShellMount
        {
            get { return _shellMount; }
            set
            {
                if (value == _shellMount)
                {
                    return;
                }
                _shellMount = value;
                
                OnPropertyChanged("ShellMount");
                OnPropertyChanged("EnableShellExtensions");
            }
        }
        public bool ShellDevices
        {
            get { return _shellDevices; }
            set
            {
                if (value == _shellDevices)
                {
                    return;
                }
                _shellDevices = value;

                OnPropertyChanged("ShellDevices");
                OnPropertyChanged("EnableShellExtensions");
            }
        }
        public bool ShellEditBurn
        {
            get { return _shellEditBurn; }
            set
            {
                if (value == _shellEditBurn)
                {
                    return;
                }
                _shellEditBurn = value;
                
                OnPropertyChanged("ShellEditBurn");
                OnPropertyChanged("EnableShellExtensions");
            }
        }
        /// <summary>
        /// Master toggle: it reads true when any of the four flags is on, and a write sets all four
        /// to the same value. The notifications are raised again because a flag that already held
        /// the value returns early from its setter without notifying.
        /// </summary>
        public bool EnableShellExtensions
        {
            get { return ShellMountTC || ShellMount || ShellDevices || ShellEditBurn; }
            set
            {
                _enableShellExtensionsChanged = true;
                ShellMountTC = value;
                ShellMount = value;
                ShellDevices = value;
                ShellEditBurn = value;
                
                OnPropertyChanged("EnableShellExtensions");
                OnPropertyChanged("ShellMountTC");
                OnPropertyChanged("ShellMount");
                OnPropertyChanged("ShellDevices");
                OnPropertyChanged("ShellEditBurn");
                
            }
        }
        public bool EnabledShellExtensionsOption
        {
            get { return _enabledShellExtensionsOption; }
            set
            {
                if (value == _enabledShellExtensionsOption)
                {
                    return;
                }
                _enabledShellExtensionsOption = value;

                OnPropertyChanged("EnabledShellExtensionsOption");
            }
        }
        private Localizable _shellExtensionText;
        public Localizable ShellExtensionsText
        {
            get { return _shellExtensionText; }
            set
            {
                if (_shellExtensionText == value)
                    return;

                _shellExtensionText = value;
                OnPropertyChanged("ShellExtensionsText");
            }
        }

        #region Constructors

        /// <summary>
        /// InitValues runs here; its first read of ImageExtensions builds the list and attaches the
        /// handler.
        /// </summary>
        public IntegrationPage(string icon, Localizable name) : base(icon, name)
        {
            RequiresAdminRights = true;
            InitValues();
            ShellExtensionsText = new Localizable { TranslationId = 6301 };
        }

        #endregion Constructors

        #region Methods

        protected override void InitValues()
        {
            // Cleared first, so a plain load is not counted as a master-toggle edit unless the
            // feature check below writes EnableShellExtensions.
            _enableShellExtensionsChanged = false;

            
            var isRegistered = ShellUtils.IsShellExtensionsEnabled() && ShellUtils.IsShellExtensionsRegistered();
            
            EnabledShellExtensionsOption = true;
            ShellMount = _shellMountOld = Settings.GetBool(SettingsOption.ShellMount);
            ShellMountTC = _shellMountTCOld =  Settings.GetBool(SettingsOption.ShellMountTC);
            ShellEditBurn = _shellEditBurnOld = Settings.GetBool(SettingsOption.ShellEditBurn);
            ShellDevices = _shellDevicesOld = Settings.GetBool(SettingsOption.ShellDevices);
            _enableShellExtensionsOld = EnableShellExtensions;

            // The baseline holds new ImageExtension objects that carry only FileType and Checked,
            // so later toggles on the live items leave it unchanged.
            _imageExtensionsOld = new BindingList<ImageExtensionBase>();
            foreach (var imgExt in ImageExtensions)
            {
                _imageExtensionsOld.Add(new ImageExtension(imgExt.FileType, null) { Checked = imgExt.Checked });
            }
            
            // Without the feature, all four flags go off and the option is disabled. Because this
            // runs after the baselines are taken, _shellMountOld and the other baselines keep the
            // stored values while the current flags are false.
            if (!BaseApp.IsFeatureActivated("win-integration"))
            {
                EnableShellExtensions = false;
                EnabledShellExtensionsOption = false;
                ShellUtils.DisableShellExtensionsRegistration();
            }
            // The select-all label is chosen from the check states just loaded.
            _checkAllLocalizable = new Localizable
            {
                TranslationId = IsAllExtensionsChecked ? 5086 : 5085
            };
            OnPropertyChanged("CheckAllLocalizable");
        }

        /// <summary>
        /// Checks the extensions first: each item is matched to the baseline by FileType, and an
        /// item with no baseline entry counts as changed because old?.Checked is then null. The
        /// master toggle is compared with the live shell-extension state, not its baseline, and the
        /// four flags count only while the master toggle is on.
        /// </summary>
        protected override bool IsAnyOptionChanged()
        {
            foreach (var imgExt in ImageExtensions)
            {

                var old = _imageExtensionsOld.FirstOrDefault(d => d.FileType == imgExt.FileType) as ImageExtension;
                if (imgExt.Checked != (old?.Checked))
                {
                    return true;
                }
            }
            if (EnableShellExtensions != (ShellUtils.IsShellExtensionsEnabled() && ShellUtils.IsShellExtensionsRegistered()) )
                return true;
            if (EnableShellExtensions && ShellMount != _shellMountOld)
                return true;
            if (EnableShellExtensions && ShellMountTC != _shellMountTCOld)
                return true;
            if (EnableShellExtensions && ShellEditBurn != _shellEditBurnOld)
                return true;
            if (EnableShellExtensions && ShellDevices != _shellDevicesOld)
                return true;
            return false;
        }

        public override void Apply()
        {
            Apply(true);
        }

        /// <summary>
        /// Order matters: associations are written first, then the changed flags, then the
        /// registration check, and InitValues runs last so the baselines reflect the saved state.
        /// </summary>
        public override void Apply(bool throwErrorMessages)
        {
            if (FileAssociationsChanged())
            {
                // Copies each item into a plain ImageExtensionBase for SetFileAssociations.
                var imgExts = new List<ImageExtensionBase>();
                foreach (var img in ImageExtensions)
                {
                    imgExts.Add(new ImageExtensionBase(img));
                }
                // When SetFileAssociations returns false, an error box is shown and the list is
                // replaced by a freshly built one with its own ListChanged handler.
                if (!BaseApp.AdminOperationsDecider.SetFileAssociations(imgExts))
                {
                    DTMessageBox.Show(DTLocalization.GetString(10040), MessageBoxButton.OK, MessageBoxImage.Hand);

                    CreateImageExtensionList();
                    OnPropertyChanged("ImageExtensions");
                }
            }
            // Each flag is saved only when it differs from its loaded baseline.
            if (ShellMount != _shellMountOld)
            {
                Settings.SetBool(SettingsOption.ShellMount, ShellMount);
            }

            if (ShellMountTC != _shellMountTCOld)
            {
                Settings.SetBool(SettingsOption.ShellMountTC, ShellMountTC);
            }
            if (ShellEditBurn != _shellEditBurnOld)
            {
                Settings.SetBool(SettingsOption.ShellEditBurn, ShellEditBurn);
            }
            if (ShellDevices != _shellDevicesOld)
            {
                Settings.SetBool(SettingsOption.ShellDevices, ShellDevices);
            }
            // A registration check is requested when the master toggle moved from its baseline, or
            // when it is on but the extensions are not registered. In either case it runs only if
            // ShellUtils reports that a check is needed.
            if (_enableShellExtensionsOld != EnableShellExtensions ||
                (!ShellUtils.IsShellExtensionsRegistered() && EnableShellExtensions))
            {
                if (ShellUtils.IsShellExtensionsNeedCheckRegistration())
                    BaseApp.AdminOperationsDecider.CheckShellExtensions();
            }

            // Records that the master toggle was written since the last load.
            if (_enableShellExtensionsChanged)
            {
                Settings.SetBool(SettingsOption.ShellExtensionsChanged, true);
            }

            // Sets the master toggle from the live state. This setter writes all four flags and
            // sets _enableShellExtensionsChanged, which is why the next line clears it; InitValues
            // then reloads the flags from Settings.
            EnableShellExtensions = ShellUtils.IsShellExtensionsEnabled() && ShellUtils.IsShellExtensionsRegistered();
            _enableShellExtensionsChanged = false;
            InitValues();
        }

        /// <summary>
        /// Fixed list of 22 file types in display order; only the CUE entry gets an extra text
        /// argument. The handler is attached after the adds, so building the list raises no
        /// option-changed events.
        /// </summary>
        private void CreateImageExtensionList()
        {
            _imageExtensions = new BindingList<ImageExtensionBase>();
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftMDX));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftMDS));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftMDF));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftISO));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftIMG));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftCCD));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftISZ));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftCDI));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftB5T));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftB6T));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftBWT));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftNRG));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftVHD));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftTC));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftHC));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftiSCSI));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftVMDK));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftVDI));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftZIP));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sft7Z));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftRAR));
            _imageExtensions.Add(new ImageExtension(SupportedFileType.sftCUE, "(ape, bin, flac, wav)"));
            _imageExtensions.ListChanged += _imageExtensions_CollectionChanged;
        }

        /// <summary>
        /// Runs on every list change: it reports the page as modified through FireOptionChanged,
        /// then sets the select-all label to 5086 if all items are checked or 5085 if any is not.
        /// </summary>
        private void _imageExtensions_CollectionChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            FireOptionChanged();
            var allOfThemChecked = true;
            foreach (var imgExt in ImageExtensions)
            {
                if (!imgExt.Checked)
                {
                    allOfThemChecked = false;
                    break;
                }
            }
            if (!allOfThemChecked)
            {
                _checkAllLocalizable.TranslationId = 5085;
            }
            else
            {
                _checkAllLocalizable.TranslationId = 5086;
            }
            OnPropertyChanged("CheckAllLocalizable");
        }
        /// <summary>
        /// Decides whether applying needs elevation. Any association difference means yes;
        /// otherwise, a master toggle equal to ShellUtils.IsShellExtensionsEnabled means no.
        /// Turning on while unregistered means yes, and turning off while registered means yes
        /// unless IsCatchShellExtensionsEnabled is true. For example, toggle off, enabled true,
        /// catch false and registered true give true.
        /// </summary>
        public bool NeedUacToApply()
        {
            if (FileAssociationsChanged())
            {
                return true;
            }
            if (EnableShellExtensions == ShellUtils.IsShellExtensionsEnabled())
            {
                return false;
            }
            if (EnableShellExtensions && !ShellUtils.IsShellExtensionsRegistered())
            {
                return true;
            }
            if (!EnableShellExtensions && !ShellUtils.IsCatchShellExtensionsEnabled() && ShellUtils.IsShellExtensionsRegistered())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Compares each checkbox with the engine's IsFileAssociated result, taking 1 for checked
        /// and 0 for unchecked; the first mismatch returns true.
        /// </summary>
        public bool FileAssociationsChanged()
        {
            var fileAssociationManager = EngineHelper.DaemonEngine.GetFileAssociationManager();
            foreach (var img in ImageExtensions)
            {
                var fromSettings = fileAssociationManager.IsFileAssociated(img.FileType);
                var fromGui = img.Checked ? 1 : 0;
                if (fromSettings != fromGui)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// True when the master toggle differs from the live state, which counts as on only if the
        /// extensions are both enabled and registered.
        /// </summary>
        public bool EnableShellExtensionChanged()
        {
            var currChecked = ShellUtils.IsShellExtensionsEnabled() && ShellUtils.IsShellExtensionsRegistered();
            var newChecked = EnableShellExtensions;
            return !(currChecked == newChecked);
        }
        /// <summary>
        /// False for an empty list or when every extension is unchecked.
        /// </summary>
        public bool IsAtLeastOneChecked()
        {
            foreach (var img in ImageExtensions)
            {
                if (img.Checked)
                    return true;
            }
            return false;
        }
        #endregion Methods
    }
}
