/*
 * Drives the page that creates a new container image. It builds on the parameters page by adding a
 * default size, size unit and unique target path. On each show it clears both password fields and,
 * after a finished operation, generates a fresh default path. Validation checks the path, then the
 * size, then the password, and passes only if all succeed before deferring to the parameters
 * page's label checks. On Next, the path gets a .tc extension, its folder and file are created,
 * and it is made unique before the base navigation runs.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Input;
using static DotNetCommon.BaseAppCore;
using ObneVik.Utils;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using EngineLib;
using Microsoft.Win32;
using ObneVik.View.Controls;
using System.Windows.Threading;
using System.IO;

namespace ObneVik.ViewModel.Wizards.Pages
{
    class CreateTrueCryptVM : CreateTrueCryptParamsVM
    {
        /// <summary>
        /// A separate timer from the base class's private one, also ticking once a second and
        /// raising NextIsEnabled. Both run while the page is shown.
        /// </summary>
        DispatcherTimer _refreshTimer;
        public CreateTrueCryptVM(DTWizardBase wizard) : base (wizard)
        {
            _refreshTimer = new System.Windows.Threading.DispatcherTimer();
            _refreshTimer.Tick += delegate(object sender, EventArgs args)
            {
                OnPropertyChanged("NextIsEnabled");
            };
            _refreshTimer.Interval = new TimeSpan(0, 0, 1);

            // Non-numeric or out-of-range size text throws (for example "abc" or "-5"), and the
            // size then falls back to 1000.
            try
            {
                Size = Convert.ToUInt32(DotNetCommon.Utils.Settings.GetString("GuiNamespace", "TCSize", "1000"));
            }
            catch (Exception)
            {
                Size = 1000;
            }

            SizeMeasurement = (SizeMeasurement)DotNetCommon.Utils.Settings.GetValue("GuiNamespace", "TCSizeMeasure", 2);

            // First takes the configured folder, then replaces it with a unique name derived from
            // that folder text followed by "NewTrueCrypt.tc".
            ImagePath = DotNetCommon.Utils.Settings.TCCustomFolder;
            ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewTrueCrypt.tc", false);
        }

        public override void OnShowPage()
        {
            SetNextButtonText();

            // After a planned operation finishes, a new default path is generated and the flag is
            // reset, so this happens once per finished operation.
            if (CurrentPlannedOperationFinished)
            {
                ImagePath = DotNetCommon.Utils.Settings.TCCustomFolder;
                ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewTrueCrypt.tc", false);
                CurrentPlannedOperationFinished = false;
            }

            // Both password fields are emptied every time the page is shown.
            Password = "";
            PasswordConfirm = "";
            _refreshTimer.Start();
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            _refreshTimer.Stop();
            base.OnHidePage();   
        }
        
        public override void SetNextButtonText()
        {
            _nextButtonText.TranslationName = IsTrueCryptFirstPage ? Errors.HorusCreateTrueCrypt : Errors.HorusNext;
        }

        /// <summary>
        /// The password check blocks navigation only when the key-file list is empty, so key files
        /// can stand in for a valid password.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return true;
            }
            if (!WizardPageValidations.IsPathParamsValid(this))
            {
                return false;
            }

            if (!WizardPageValidations.IsVHDSizeValid(this, true))
            {
                return false;
            }

            if (!WizardPageValidations.IsPasswordParamsValid(this) &&
                KeyFilesItemsCollection.Count == 0)
            {
                return false;
            }
            
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {
            m_License.CheckLicense();

            if (!Wizard.CheckFeatureState())
                return false;

            // The extension is forced to "tc" before the folder and file are created. If creation
            // fails, navigation stops. Otherwise, GetUniqueFileName is applied once more before
            // moving on.
            ImagePath = EngineHelper.AddChangeExtension(ImagePath, "tc");
            if (!EngineHelper.TryCreateFolderAndFile(ImagePath))
                return false;
            ImagePath = EngineHelper.GetUniqueFileName(ImagePath, false);
            return base.MoveNextPageCommandExecute();
        }
        #region BrowseImage Command

        private RelayCommand _browse;

        /// <summary>Switches adding the container to the image catalog on or off.</summary>
        public void ChangeAddToIC()
        {
            IsAddToICEnabled = !IsAddToICEnabled;
        }

        /// <summary>
        /// Declared again in this class with its own lazily created command, which opens this
        /// class's Browse.
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute));
            }
        }

        private void Browse()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string extension = ".tc";
            string filter = Localization.GetString(64591);
            filter += " (*" + extension + ")|*" + extension;
            dlg.Filter = filter;
            FileInfo file;
            try
            {
                file = new FileInfo(ImagePath);

                if (file.Directory != null && file.Directory.Exists)
                    dlg.InitialDirectory = file.Directory.FullName;

                dlg.FileName = file.Name;
            }
            catch (Exception)
            {
                dlg.FileName = "NewTrueCrypt.tc";
            }

            if (dlg.ShowDialog() == true)
            {
                ImagePath = dlg.FileName;
            }
        }

        private bool BrowseCanExecute()
        {
            return true;
        }
        #endregion
    }
}
