/*
 * Builds an audio disc image through three wizard pages: a track list, advanced image options and
 * a progress page. Reaching the progress page via Next copies the track list and option values
 * into save parameters, stores some choices in settings and starts an asynchronous save logged to
 * the progress page. A finished handler, attached in the constructor for create or edit mode, then
 * adds the image to the catalog on success and clears the project; Destroy detaches it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using EngineLib;
using ObneVik.Utils;
using System.Windows;
using ObneVik.View.SecondaryWindows;
using System.IO;
using ObneVik.Analytics;
using DotNetCommon.Utils;

namespace ObneVik.ViewModel.Wizards
{
    class CreateAudioImageWizard : DTWizardBase
    {
        internal AudioProjectVM _audioProjectVM;
        EditImageAdvancedOptionsVM _editImageAdvancedOptionsVM;
        ProgressPageVM _progressPageVM;
        /// <summary>
        /// Stays null until the progress page starts a save, so the finished handler ignores any
        /// finish event that arrives before then.
        /// </summary>
        ISaveImageParameters saveImageParameters;
        /// <summary>
        /// Edit mode changes only the project type given to the base and which finished event is
        /// handled.
        /// </summary>
        public CreateAudioImageWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel, bool isEditMode = false) : base(wizardModel, isEditMode == false ? ProjectType.CreateAudioImage : ProjectType.EditAudioImage)
        {
            if (isEditMode)
            {
                EventAggregator.OnEditAudioImageFinished += OnCreateEditAudioImageFinished;
            }
            else
            {
                EventAggregator.OnCreateAudioImageFinished += OnCreateEditAudioImageFinished;
            }
        }

        /// <summary>
        /// Both events are detached, so this works whichever mode the wizard was built in.
        /// </summary>
        public override void Destroy()
        {
            EventAggregator.OnEditAudioImageFinished -= OnCreateEditAudioImageFinished;
            EventAggregator.OnCreateAudioImageFinished -= OnCreateEditAudioImageFinished;
            base.Destroy();
        }

        protected override void WizardHelp()
        {
            if (WizardType == ProjectType.EditAudioImage)
            {
                EngineHelper.GoUrl("http://help.example/advanced\\EditImage");
                new SenderGoogleAnalytics().SendMessageEvent("Wizards", ProjectType.EditAudioImage.ToString(), "Help", 0, false);
            }
            else base.WizardHelp();
        }

        /// <summary>
        /// The track list VM exists only after CreatePages, hence the null check.
        /// </summary>
        public override void ClearProject()
        {
            if (_audioProjectVM != null)
            {
                this._audioProjectVM.Clear();
            }
            base.ClearProject();
        }

        /// <summary>
        /// Adds the track list, advanced options and progress pages in that order after the base
        /// pages, and links the options VM to the track list VM.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();

            _audioProjectVM = new AudioProjectVM(this, false, true);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateAudioProjectPage(), _audioProjectVM));

            _editImageAdvancedOptionsVM = new EditImageAdvancedOptionsVM(this);
            _audioProjectVM.LinkedViewModelVM = _editImageAdvancedOptionsVM;
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CrateEditImageAdvancedOptionsPage(), _editImageAdvancedOptionsVM));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        /// <summary>
        /// The save starts only when the progress page is shown after Next; in every case the shown
        /// page's own OnShowPage still runs at the end.
        /// </summary>
        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            if (this._progressPageVM == pageViewAndModelPair.Model)
            {
                if (BaseApp.NextPressed == true)
                {
					IMediaManager iMM = BaseApp.daemonEngine.GetMediaManager();
					iMM.CreateSaveImageParameters(out saveImageParameters);
                    // An audio image has no file tree: the tree is null, the file system is the
                    // audio CD type, and tracks come from SetAudioList.
                    saveImageParameters.SetTree(null, DiskFileSystemType.fsAudioCD);
                    saveImageParameters.SetAudioList(_audioProjectVM.m_AudioList);

                    // Each of compression, splitting and password is passed only while its option
                    // is enabled.
                    if (_editImageAdvancedOptionsVM.CompressImageEnabled == true)
                    {
                        saveImageParameters.SetCompress(_editImageAdvancedOptionsVM.CompressImage);
                    }

                    if (_editImageAdvancedOptionsVM.IsSplitFileEnabled == true)
                    {
                        // The split checkbox goes in as 1 or 0, the size as an int.
                        saveImageParameters.SetSplitInfo(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSplitFileChecked),
                                                         (int)_editImageAdvancedOptionsVM.SplitSize);
                    }

                    // Requires both the box checked and the option enabled, so the first argument
                    // passed is 1 here.
                    if (Convert.ToBoolean(_editImageAdvancedOptionsVM.IsSetPasswordChecked) == true &&
                         _editImageAdvancedOptionsVM.IsSetPasswordEnabled == true)
                    {
                        saveImageParameters.SetPassword(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSetPasswordChecked), 
                            _editImageAdvancedOptionsVM.Password);
                    }
                    saveImageParameters.SetOutputFileName(_editImageAdvancedOptionsVM.ImagePath);
                    saveImageParameters.SetAsynchronous(1);
                    saveImageParameters.SetLogHandler(this._progressPageVM);

                    // Unless custom folders are on, the image folder is remembered by cutting
                    // everything after the last backslash: C:\Images\disc.iso stores C:\Images\,
                    // and a path without a backslash stores an empty string.
                    if (!Settings.IsCustomFoldersChecked)
                    {
                        Settings.SetString("Config\\CustomFolders", "Images", _editImageAdvancedOptionsVM.ImagePath.Remove(_editImageAdvancedOptionsVM.ImagePath.LastIndexOf("\\") + 1));
                    }
                    Settings.SetValue("GuiNamespace", "EditCompress", _editImageAdvancedOptionsVM.CompressImage);
                    Settings.SetValue("GuiNamespace", "EditSplit", _editImageAdvancedOptionsVM.IsSplitFileChecked);
                    Settings.SetValue("GuiNamespace", "EditSplitSize", (int)_editImageAdvancedOptionsVM.SplitSize);

                    SetProgressDetailsDictionary();
                    iMM.SaveToImage(saveImageParameters);
                    // Set once the save has been started, not when it finishes.
                    _audioProjectVM.CurrentPlannedOperationFinished = true;
                }
            }
            pageViewAndModelPair.Model.OnShowPage();
        }

        /// <summary>
        /// Rows shown on the progress page: image type, planned size formatted by
        /// GetFileSizeString, and the output path.
        /// </summary>
        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values.Add(Localization.GetString("TXT_IMAGE_TYPE") + ":", _editImageAdvancedOptionsVM.CurrentImageType.Value.ToString());
            values.Add(Localization.GetString("DLG_SPAC_HDD_SZ"), EngineHelper.GetFileSizeString(_audioProjectVM.PlannedSpace));
            values.Add(Localization.GetString("DLG_IMAGE_PATH"), _editImageAdvancedOptionsVM.ImagePath);
            _progressPageVM.OperationDescriptionDictionary = values;
        }


        /// <summary>
        /// Acts only on an uncancelled save with result 0 after this wizard set its parameters.
        /// When adding to the image catalog is enabled, a new root-level catalog item is pointed at
        /// the output file, validated and given a unique name; the project is then cleared. The
        /// password checkbox is reset on every call.
        /// </summary>
        private void OnCreateEditAudioImageFinished(bool bCancelled, int result)
        {
            if (saveImageParameters != null && bCancelled == false && result == 0)
            {
                if (Convert.ToBoolean(_editImageAdvancedOptionsVM.IsAddToICEnabled))
                {
                    ITreeItems pRootFolder;
                    BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out pRootFolder);

                    IImageCatalog pImageCatalog = BaseApp.daemonEngine.GetImageCatalog();
                    string sOutName;
                    saveImageParameters.GetOutputFileName(out sOutName);
                    ITreeItem pNewItems = null;
                    string newName;

                    // The name comes from the output file name without extension, after
                    // GetFileNameWithoutNumerationInBraces, made unique within the root folder.
                    pRootFolder.GetUniqueName(Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(sOutName)), out newName);

                    pImageCatalog.AddItem(pRootFolder, ref pNewItems);

                    IImageInfo pImageInfo;
                    pNewItems.GetImageInfo(out pImageInfo);
                    pImageInfo.Path = sOutName;
                    pImageInfo.Validate();
                    pNewItems.Name = newName;
                }
                ClearProject();
            }
            _editImageAdvancedOptionsVM.IsSetPasswordChecked = false;
        }

        public override string FeatureGUID
        {
            get { return "new-image"; }
        }

        /// <summary>
        /// Hidden in create mode; in edit mode shown only while the feature named by FeatureGUID is
        /// not activated.
        /// </summary>
        public override bool IsVisibleLearnMoreBtn
        {
            get 
            {
                if (WizardType == ProjectType.CreateAudioImage)
                    return false;
                return !BaseApp.IsFeatureActivated(this.FeatureGUID);
            }
        }
    }
}
