/*
 * Edits the program's confirmation prompt switches and the image in use check on a preferences
 * page. Each option is a bindable property backed by a field, paired with a baseline field that
 * holds the last loaded value. InitValues fills both from storage, and IsAnyOptionChanged compares
 * them. Apply writes the current values back and then calls InitValues, so the baselines match
 * what was just saved.
 */
using System;
using System.Windows;
using JalraLia.NET.Common.Localization;
using DotNetCommon;
using ObneVik.Preferences.ViewModel.Base;

namespace ObneVik.Preferences.ViewModel
{
    internal sealed class ConfirmationPageVM : PreferencesBasePage
    {
        #region Private Fields

        /// <summary>
        /// Each option has a live field bound to the view and an Old field holding the value last
        /// read from storage. IsAnyOptionChanged reports a change only while some pair differs.
        /// </summary>
        private bool _confirmDeleteInvalidImages;
        private bool _confirmDeleteInvalidImagesOld;
        private bool _confirmUnmountAll;
        private bool _confirmUnmountAllOld;

        private bool _confirmEnableBackupTasks;
        private bool _confirmEnableBackupTasksOld;
        private bool _confirmRemoveBackupTasks;
        private bool _confirmRemoveBackupTasksOld;
        private bool _confirmStartBackupTasks;
        private bool _confirmStartBackupTasksOld;

        private bool _confirmExit;
        private bool _confirmExitOld;
        private bool _confirmDeleteImage;
        private bool _confirmDeleteImageOld;
        private bool _imageInUseCheck;
        private bool _imageInUseCheckOld;

        #endregion

        #region Public Properties

        /// <summary>
        /// Like every property in this class, the setter returns early on an equal value, so
        /// PropertyChanged is raised only for a real change.
        /// </summary>
        public bool ImageInUseCheck
        {
            get { return _imageInUseCheck; }
            set
            {
                if (_imageInUseCheck == value)
                    return;

                _imageInUseCheck = value;
                OnPropertyChanged("ImageInUseCheck");
            }
        }

        public bool ConfirmDeleteImage
        {
            get { return _confirmDeleteImage; }
            set
            {
                if (_confirmDeleteImage == value)
                    return;

                _confirmDeleteImage = value;
                OnPropertyChanged("ConfirmDeleteImage");
            }
        }

        public bool ConfirmEnableBackupTasks
        {
            get { return _confirmEnableBackupTasks; }
            set
            {
                if (_confirmEnableBackupTasks == value)
                    return;

                _confirmEnableBackupTasks = value;
                OnPropertyChanged("ConfirmEnableBackupTasks");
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
                OnPropertyChanged("ConfirmRemoveBackupTasks");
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
                OnPropertyChanged("ConfirmStartBackupTasks");
            }
        }

        public bool ConfirmExit
        {
            get { return _confirmExit; }
            set
            {
                if (_confirmExit == value)
                    return;

                _confirmExit = value;
                OnPropertyChanged("ConfirmExit");
            }
        }

        public bool ConfirmUnmountAll
        {
            get { return _confirmUnmountAll; }
            set
            {
                if (_confirmUnmountAll == value)
                    return;

                _confirmUnmountAll = value;
                OnPropertyChanged("ConfirmUnmountAll");
            }
        }

        public bool ConfirmDeleteInvalidImages
        {
            get { return _confirmDeleteInvalidImages; }
            set
            {
                if (_confirmDeleteInvalidImages == value)
                    return;

                _confirmDeleteInvalidImages = value;
                OnPropertyChanged("ConfirmDeleteInvalidImages");
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Loading at construction makes the page open showing the stored settings, with every pair
        /// equal and nothing marked changed.
        /// </summary>
        public ConfirmationPageVM(string icon, Localizable name) : base(icon, name)
        {
            InitValues();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// In each chained assignment the baseline field is set first and the property second,
        /// because the right-hand assignment completes before the setter is called. The setter then
        /// raises PropertyChanged for the view.
        /// </summary>
        protected override void InitValues()
        {
            // This option lives in the settings store rather than the preferences manager. It is
            // kept as an integer under AskImageInUse, with 1 passed as the fallback.
            // Convert.ToBoolean turns any nonzero integer into true, so 0 reads as false while 1
            // or 2 read as true.
            ImageInUseCheck = _imageInUseCheckOld = Convert.ToBoolean(BaseApp.settings.GetInt("AskImageInUse", "GuiNamespace", 1));
            ConfirmDeleteImage = _confirmDeleteImageOld = BaseApp.UserPreferencesManager.ConfirmDeleteImage;
            ConfirmExit = _confirmExitOld = BaseApp.UserPreferencesManager.ConfirmExitGui;
            ConfirmUnmountAll = _confirmUnmountAllOld = BaseApp.UserPreferencesManager.ConfirmUnmountAll;
            ConfirmDeleteInvalidImages = _confirmDeleteInvalidImagesOld = BaseApp.UserPreferencesManager.ConfirmDeleteInvalidImages;

            ConfirmEnableBackupTasks = _confirmEnableBackupTasksOld = BaseApp.UserPreferencesManager.ConfirmEnableBackupTasks;
            ConfirmRemoveBackupTasks = _confirmRemoveBackupTasksOld = BaseApp.UserPreferencesManager.ConfirmRemoveBackupTasks;
            ConfirmStartBackupTasks = _confirmStartBackupTasksOld = BaseApp.UserPreferencesManager.ConfirmStartBackupTasks;
        }

        /// <summary>
        /// Returns on the first differing pair. The order of the checks changes only how many are
        /// made, not the result.
        /// </summary>
        protected override bool IsAnyOptionChanged()
        {
            if (ImageInUseCheck != _imageInUseCheckOld) return true;
            if (ConfirmDeleteImage != _confirmDeleteImageOld) return true;
            if (ConfirmExit != _confirmExitOld) return true;
            if (ConfirmUnmountAll != _confirmUnmountAllOld) return true;
            if (ConfirmDeleteInvalidImages != _confirmDeleteInvalidImagesOld) return true;

            if (ConfirmEnableBackupTasks != _confirmEnableBackupTasksOld) return true;
            if (ConfirmRemoveBackupTasks != _confirmRemoveBackupTasksOld) return true;
            if (ConfirmStartBackupTasks != _confirmStartBackupTasksOld) return true;

            return false;
        }

        #endregion

        #region Public methods

        public override void Apply(bool throwErrorMessages)
        {
            // ConfirmExit is stored under the manager's ConfirmExitGui member.
            BaseApp.UserPreferencesManager.ConfirmDeleteImage = ConfirmDeleteImage;
            BaseApp.UserPreferencesManager.ConfirmExitGui = ConfirmExit;
            BaseApp.UserPreferencesManager.ConfirmUnmountAll = ConfirmUnmountAll;
            BaseApp.UserPreferencesManager.ConfirmDeleteInvalidImages = ConfirmDeleteInvalidImages;
            // Convert.ToInt32 stores true as 1 and false as 0, the form InitValues reads back.
            // This value goes to the settings store rather than the preferences manager.
            BaseApp.settings.SetInt("AskImageInUse", "GuiNamespace", Convert.ToInt32(ImageInUseCheck));

            BaseApp.UserPreferencesManager.ConfirmEnableBackupTasks = ConfirmEnableBackupTasks;
            BaseApp.UserPreferencesManager.ConfirmRemoveBackupTasks = ConfirmRemoveBackupTasks;
            BaseApp.UserPreferencesManager.ConfirmStartBackupTasks = ConfirmStartBackupTasks;

            // Save is called once, after all seven manager values are set.
            BaseApp.UserPreferencesManager.Save();
            // Rereads storage into both the live and the baseline fields. After the save every
            // pair therefore matches, and IsAnyOptionChanged returns false until the next edit.
            InitValues();
        }
        #endregion
    }
}
