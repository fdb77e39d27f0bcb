/*
 * Holds a password and its confirmation for a device selection wizard page, and decides whether
 * the wizard may move on. Each setter also raises NextIsEnabled so that bound controls re-check
 * it. Showing the page clears both fields. CanMoveToNextPage skips all checks unless the wizard is
 * unlocked. Otherwise it runs the base check first, then the password checks, and sets an error id
 * and image on failure.
 */
using System;
using System.Windows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Represents the view model for a device selection page for protected data.
    /// </summary>
    internal class ProtectedDataDeviceSelectionVM : USBCollectionDeviceBaseVM
    {
        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                // An equal value returns early, so assigning the same text again raises no
                // notifications.
                if (_password == value)
                    return;

                _password = value;
                OnPropertyChanged("Password");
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

        public ProtectedDataDeviceSelectionVM(DTWizardBase wizard)
            : base(wizard)
        {
            DriveLabel = "Protected Data";
        }

        public override bool MovePrevPageCommandExecute()
        {
            Wizard.ClearProject();
            return false;
        }

        public override void OnShowPage()
        {
            // Both fields are reset each time the page is shown, so an earlier entry does not
            // carry over.
            Password = PasswordConfirm = String.Empty;

            base.OnShowPage();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true,
                                               bool notifyLinkedModel = true)
        {
            // When neither unlock flag is set, the page passes without any device or password
            // check.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;
            // The base check runs first, and a failure there stops before any password check.
            if (!base.CanMoveToNextPage(false, notifyLinkedModel))
                return false;

            if (String.IsNullOrEmpty(Password))
            {
                ErrorText.TranslationId = 4706;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                return false;
            }
            // An empty password is caught first, so the mismatch error only appears for a
            // non-empty password.
            if (Password != PasswordConfirm)
            {
                ErrorText.TranslationId = 4201;
                ErrorMessageImage = MessageBoxImage.Hand;
                return false;
            }

            // On success the error id is reset, so a message left by an earlier failed check is
            // replaced.
            ErrorText.TranslationId = 0;
            return true;
        }

    }
}
