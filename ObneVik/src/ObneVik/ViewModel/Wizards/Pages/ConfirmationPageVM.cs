/*
 * Backs the preferences page where each confirmation prompt is switched on or off.
 * SetInitialValues reads every flag from BaseApp.UserPreferencesManager into both a bound property
 * and an Old copy. IsAnyOptionChanged compares the two sets, and Apply writes all ten flags back
 * and saves them in one call. Each setter ignores an unchanged value and otherwise raises its own
 * change plus NextIsEnabled, so the wizard re-evaluates its buttons.
 */
using System;
using System.Text;
using DotNetCommon.ModelCore;
using DotNetCommon.ModelCore.Linked;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.PreferencesUtils;
using JalraLia.NET.Common.View.UserControls.Clases;
using JalraLia.NET.Common.View.UserControls.Controls;
using JalraLia.NET.Common.View.Windows;
using DotNetCommon;
using DotNetCommon.Statistics.Model;
using DotNetCommon.Utils.LangUpdate;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Preferences;



namespace ObneVik.ViewModel.Wizards.Pages
{
    internal sealed class ConfirmationPageVM : PreferencesPageBase
    {
        public ConfirmationPageVM(DotNetCommon.ViewModel.Wizards.Base.DTWizardBase wizard) : base(wizard)
        {
        }



        /// <summary>
        /// Every option is held twice: the value bound to the view, and an Old copy holding the
        /// value read by SetInitialValues. Only a difference inside a pair counts as a change.
        /// </summary>
        private bool _confirmDeleteInvalidImages;

        private bool _confirmDeleteInvalidImagesOld;

        private bool _confirmUnmountAll;

        private bool _confirmUnmountAllOld;

        private bool _confirmRemoveAll;

        private bool _confirmRemoveAllOld;

        private bool _confirmEnableBackupTasks;

        private bool _confirmEnableBackupTasksOld;

        private bool _confirmRemoveBackupTasks;

        private bool _confirmRemoveBackupTasksOld;

        private bool _confirmStartBackupTasks;

        private bool _confirmStartBackupTasksOld;

        private bool _confirmExitGui;

        private bool _confirmExitGuiOld;

        private bool _confirmExitTray;

        private bool _confirmExitTrayOld;

        private bool _confirmDeleteImage;

        private bool _confirmDeleteImageOld;

        /// <summary>
        /// Pairs with the ConfirmImageIsInUse preference, the only flag here whose property name
        /// differs from its preference name.
        /// </summary>
        private bool _imageInUseCheck;

        private bool _imageInUseCheckOld;





        /// <summary>
        /// Same pattern as every setter below: an equal value returns with no notification, and a
        /// change raises this property and NextIsEnabled.
        /// </summary>
        public bool ImageInUseCheck
        {
            get { return _imageInUseCheck; }
            set
            {
                if (_imageInUseCheck != value)
                {
                    _imageInUseCheck = value;
                    OnPropertyChanged(nameof(ImageInUseCheck));
                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        /// <summary>
        /// Stored in the ConfirmDeleteImage preference by Apply and compared with
        /// _confirmDeleteImageOld by IsAnyOptionChanged.
        /// </summary>
        public bool ConfirmDeleteImage
        {
            get { return _confirmDeleteImage; }
            set
            {
                if (_confirmDeleteImage != value)
                {
                    _confirmDeleteImage = value;
                    OnPropertyChanged(nameof(ConfirmDeleteImage));
                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        /// <summary>
        /// Uses an early return for the equal case, which behaves the same as the wrapped if in the
        /// other setters.
        /// </summary>
        public bool ConfirmEnableBackupTasks
        {
            get { return _confirmEnableBackupTasks; }
            set
            {
                if (_confirmEnableBackupTasks == value)
                    return;

                _confirmEnableBackupTasks = value;
                OnPropertyChanged(nameof(ConfirmEnableBackupTasks));
                OnPropertyChanged(nameof(NextIsEnabled));
            }
        }

        public bool ConfirmRemoveBackupTasks
        {
            get { return _confirmRemoveBackupTasks; }
            set
            {
                if (_confirmRemoveBackupTasks == value)
                    return;

                _confirmRemoveBackupTasks = value;
                OnPropertyChanged(nameof(ConfirmRemoveBackupTasks));
                OnPropertyChanged(nameof(NextIsEnabled));
            }
        }

        public bool ConfirmStartBackupTasks
        {
            get { return _confirmStartBackupTasks; }
            set
            {
                if (_confirmStartBackupTasks == value)
                    return;

                _confirmStartBackupTasks = value;
                OnPropertyChanged(nameof(ConfirmStartBackupTasks));
                OnPropertyChanged(nameof(NextIsEnabled));
            }
        }

        /// <summary>
        /// The GUI and tray exit prompts are separate flags with separate preferences, so each can
        /// be switched on its own.
        /// </summary>
        public bool ConfirmExitGui
        {
            get { return _confirmExitGui; }
            set
            {
                if (_confirmExitGui != value)
                {
                    _confirmExitGui = value;
                    OnPropertyChanged(nameof(ConfirmExitGui));

                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        public bool ConfirmExitTray
        {
            get { return _confirmExitTray; }
            set
            {
                if (_confirmExitTray != value)
                {
                    _confirmExitTray = value;
                    OnPropertyChanged(nameof(ConfirmExitTray));

                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        /// <summary>
        /// Stored in ConfirmUnmountAll; ConfirmRemoveAll below follows the same path through load,
        /// compare and Apply.
        /// </summary>
        public bool ConfirmUnmountAll
        {
            get { return _confirmUnmountAll; }
            set
            {
                if (_confirmUnmountAll != value)
                {
                    _confirmUnmountAll = value;
                    OnPropertyChanged(nameof(ConfirmUnmountAll));
                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        public bool ConfirmRemoveAll
        {
            get { return _confirmRemoveAll; }
            set
            {
                if (_confirmRemoveAll != value)
                {
                    _confirmRemoveAll = value;
                    OnPropertyChanged(nameof(ConfirmRemoveAll));
                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        /// <summary>
        /// Stored in the ConfirmDeleteInvalidImages preference and loaded together with the other
        /// image flags.
        /// </summary>
        public bool ConfirmDeleteInvalidImages
        {
            get { return _confirmDeleteInvalidImages; }
            set
            {
                if (_confirmDeleteInvalidImages != value)
                {
                    _confirmDeleteInvalidImages = value;
                    OnPropertyChanged(nameof(ConfirmDeleteInvalidImages));
                    OnPropertyChanged(nameof(NextIsEnabled));
                }
            }
        }

        /// <summary>
        /// Localized string 6340 is passed to string.Format with the application name as argument
        /// {0}. If the text has no placeholder, string.Format returns it unchanged.
        /// </summary>
        public string ExitGuiString { get { return string.Format(DTLocalization.GetString(6340), "DAEMON Tools Lite"); } }



        /// <summary>
        /// Flags if Previous button should be shown or not
        /// </summary>
        public override Visibility PreviousButtonVisibility { get { return Visibility.Visible; } }

        /// <summary>
        /// Indicates whether close button should be shown or not
        /// Close button always shows last page command (main window)
        /// </summary>
        public override Visibility MainWindowButtonVisibility { get { return Visibility.Collapsed; } }
        #region Common methods to initialize/apply/cancel page.

            public override void SetInitialValues()
            {
                base.SetInitialValues();
                
                // The chained assignment stores the preference in the Old field first and then
                // passes the same value to the setter. Both start equal, so IsAnyOptionChanged
                // returns false right after loading.
                ImageInUseCheck = _imageInUseCheckOld = (bool)BaseApp.UserPreferencesManager.ConfirmImageIsInUse;

                ConfirmDeleteImage = _confirmDeleteImageOld = (bool)BaseApp.UserPreferencesManager.ConfirmDeleteImage;

                ConfirmExitGui = _confirmExitGuiOld = (bool)BaseApp.UserPreferencesManager.ConfirmExitGui;
                ConfirmExitTray = _confirmExitTrayOld = (bool)BaseApp.UserPreferencesManager.ConfirmExitTray;

                ConfirmUnmountAll = _confirmUnmountAllOld = (bool)BaseApp.UserPreferencesManager.ConfirmUnmountAll;
                ConfirmRemoveAll = _confirmRemoveAllOld = (bool)BaseApp.UserPreferencesManager.ConfirmRemoveAll;

                ConfirmDeleteInvalidImages = _confirmDeleteInvalidImagesOld = (bool)BaseApp.UserPreferencesManager.ConfirmDeleteInvalidImages;

                ConfirmEnableBackupTasks = _confirmEnableBackupTasksOld = (bool)BaseApp.UserPreferencesManager.ConfirmEnableBackupTasks;
                ConfirmRemoveBackupTasks = _confirmRemoveBackupTasksOld = (bool)BaseApp.UserPreferencesManager.ConfirmRemoveBackupTasks;
                ConfirmStartBackupTasks = _confirmStartBackupTasksOld = (bool)BaseApp.UserPreferencesManager.ConfirmStartBackupTasks;
            }

            /// <summary>
            /// True as soon as any one of the ten flags differs from its loaded value. Switching a
            /// flag and switching it back gives false again.
            /// </summary>
            public override bool IsAnyOptionChanged()
            {
                return  ImageInUseCheck != _imageInUseCheckOld ||
                        ConfirmDeleteImage != _confirmDeleteImageOld ||
                        ConfirmExitGui != _confirmExitGuiOld ||
                        ConfirmExitTray != _confirmExitTrayOld ||
                        ConfirmUnmountAll != _confirmUnmountAllOld ||
                        ConfirmRemoveAll != _confirmRemoveAllOld ||
                        ConfirmDeleteInvalidImages != _confirmDeleteInvalidImagesOld ||
                        ConfirmEnableBackupTasks != _confirmEnableBackupTasksOld ||
                        ConfirmRemoveBackupTasks != _confirmRemoveBackupTasksOld ||
                        ConfirmStartBackupTasks != _confirmStartBackupTasksOld;
            }

            /// <summary>
            /// All ten flags are written whether they changed or not. The Old fields are not
            /// updated here, so IsAnyOptionChanged keeps returning true for a changed flag until
            /// SetInitialValues runs again.
            /// </summary>
            public override bool Apply()
            {
                BaseApp.UserPreferencesManager.ConfirmDeleteImage = ConfirmDeleteImage;

                BaseApp.UserPreferencesManager.ConfirmExitGui = ConfirmExitGui;
                BaseApp.UserPreferencesManager.ConfirmExitTray = ConfirmExitTray;

                BaseApp.UserPreferencesManager.ConfirmUnmountAll = ConfirmUnmountAll;
                BaseApp.UserPreferencesManager.ConfirmRemoveAll = ConfirmRemoveAll;

                BaseApp.UserPreferencesManager.ConfirmDeleteInvalidImages = ConfirmDeleteInvalidImages;

                BaseApp.UserPreferencesManager.ConfirmImageIsInUse = ImageInUseCheck;

                BaseApp.UserPreferencesManager.ConfirmEnableBackupTasks = ConfirmEnableBackupTasks;
                BaseApp.UserPreferencesManager.ConfirmRemoveBackupTasks = ConfirmRemoveBackupTasks;
                BaseApp.UserPreferencesManager.ConfirmStartBackupTasks = ConfirmStartBackupTasks;

                // Save runs after every assignment, so all ten values are persisted in one call;
                // the method then always reports success.
                BaseApp.UserPreferencesManager.Save();
                return true;
            }



        #endregion

    }
}
