/*
 * Builds a data disc image through three wizard pages: a data project, advanced image options and
 * a progress page. When the progress page is reached via Next, the project tree, file system, disc
 * type, optional boot settings and option values go into save parameters, some choices are stored
 * in settings, and an asynchronous save starts with its log going to the progress page. The
 * finished handler, attached for create or edit mode, catalogs the image on success and clears the
 * project.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using EngineLib;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using System.Windows;
using System.IO;
using System.Globalization;
using ObneVik.Analytics;
using DotNetCommon.Utils;

namespace ObneVik.ViewModel.Wizards
{
    class CreateDataImageWizard : DTWizardBase
    {
        /// <summary>
        /// Project page model; its tree, file system, disk type and boot fields feed the save
        /// parameters.
        /// </summary>
        public WriteDataProjectVM WriteDataProjectVM;
        ProgressPageVM _progressPageVM;
        EditImageAdvancedOptionsVM _editImageAdvancedOptionsVM;
        /// <summary>
        /// Set only when a save starts; while it is null the finished handler skips cataloguing and
        /// clearing.
        /// </summary>
        ISaveImageParameters saveImageParameters;

        public CreateDataImageWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel, bool isEditMode = false) : base(wizardModel, (isEditMode == false ? ProjectType.CreateDataImage : ProjectType.EditDataImage))
        {
            if (isEditMode)
            {
                EventAggregator.OnEditDataImageFinished += OnCreateEditDataImageFinished;
            }
            else
            {
                EventAggregator.OnCreateDataImageFinished += OnCreateEditDataImageFinished;
            }
        }

        /// <summary>
        /// Detaches both events, since only one of them was attached in the constructor.
        /// </summary>
        public override void Destroy()
        {
            EventAggregator.OnEditDataImageFinished -= OnCreateEditDataImageFinished;
            EventAggregator.OnCreateDataImageFinished -= OnCreateEditDataImageFinished;
            base.Destroy();
        }

        /// <summary>
        /// Only edit mode has its own help page and analytics event; create mode uses the base
        /// help.
        /// </summary>
        protected override void WizardHelp()
        {
            if (WizardType == ProjectType.EditDataImage)
            {
                EngineHelper.GoUrl("http://help.example/advanced\\EditImage");
                new SenderGoogleAnalytics().SendMessageEvent("Wizards", ProjectType.EditDataImage.ToString(), "Help", 0, false);
            }
            else base.WizardHelp();
        }

        public override void ClearProject()
        {
            if (WriteDataProjectVM != null)
            {
                this.WriteDataProjectVM.Clear();
            }
            base.ClearProject();
        }

        /// <summary>
        /// Page order after the base pages: data project, advanced options, progress. The options
        /// VM becomes the project VM's linked model.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();

            WriteDataProjectVM = new WriteDataProjectVM(this, false, true);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateDataProjectPage(), WriteDataProjectVM));

            _editImageAdvancedOptionsVM = new EditImageAdvancedOptionsVM(this);
            WriteDataProjectVM.LinkedViewModelVM = _editImageAdvancedOptionsVM;
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CrateEditImageAdvancedOptionsPage(), _editImageAdvancedOptionsVM));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        /// <summary>
        /// Nothing is saved unless the progress page is being shown after Next; the page's own
        /// OnShowPage always runs last.
        /// </summary>
        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            if (this._progressPageVM == pageViewAndModelPair.Model)
            {
                if (BaseApp.NextPressed == true)
                {
					IMediaManager iMM = BaseApp.daemonEngine.GetMediaManager();
					iMM.CreateSaveImageParameters(out saveImageParameters);
                    // Unlike audio images, the real project tree and chosen file system are
                    // passed, plus the disc type.
                    saveImageParameters.SetTree(WriteDataProjectVM.ProjectTree, WriteDataProjectVM.CurrentFileSystem.Value);
                    saveImageParameters.SetDiskType(WriteDataProjectVM.CurrentDiskType);

                    // Compression, split and password settings are only applied while the matching
                    // option is enabled.
                    if (_editImageAdvancedOptionsVM.CompressImageEnabled == true)
                    {
                        saveImageParameters.SetCompress(_editImageAdvancedOptionsVM.CompressImage);
                    }

                    if (_editImageAdvancedOptionsVM.IsSplitFileEnabled == true)
                    {
                        saveImageParameters.SetSplitInfo(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSplitFileChecked),
                            (int)_editImageAdvancedOptionsVM.SplitSize);
                    }

                    // Both checked and enabled are required; Convert.ToInt32 of the checked flag
                    // is then 1.
                    if (Convert.ToBoolean(_editImageAdvancedOptionsVM.IsSetPasswordChecked) == true &&
                         _editImageAdvancedOptionsVM.IsSetPasswordEnabled == true)
                    {
                        saveImageParameters.SetPassword(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSetPasswordChecked), _editImageAdvancedOptionsVM.Password);
                    }

                    // For a bootable project the boot parameters are set on the project tree
                    // itself. LoadSegment is read as hexadecimal, so "1A" gives 26; text that is
                    // not hex makes ushort.Parse throw, and values above FFFF overflow. The sector
                    // count is cast to ushort, keeping only its low 16 bits, so 65537 becomes 1.
                    if (WriteDataProjectVM.IsBootable)
                    {
                        ushort segm = ushort.Parse(WriteDataProjectVM.LoadSegment, NumberStyles.HexNumber);
                        uint sectCount = WriteDataProjectVM.SectorsCount;
                        WriteDataProjectVM.ProjectTree.SetBootParameters(WriteDataProjectVM.CurrentEmulationType.Value, segm, (ushort)sectCount);
                    }
                    saveImageParameters.SetOutputFileName(_editImageAdvancedOptionsVM.ImagePath);
                    saveImageParameters.SetAsynchronous(1);
                    saveImageParameters.SetLogHandler(this._progressPageVM);

                    if (!Settings.IsCustomFoldersChecked)
                    {
                        // Remembers the image folder unless custom folders are on: text after the
                        // last backslash is removed, so D:\Out\data.iso stores D:\Out\.
                        Settings.SetString("Config\\CustomFolders", "Images", _editImageAdvancedOptionsVM.ImagePath.Remove(_editImageAdvancedOptionsVM.ImagePath.LastIndexOf("\\") + 1));
                    }
                    // The compress and split choices are saved whether or not those options were
                    // enabled for this image.
                    Settings.SetValue("GuiNamespace", "EditCompress", _editImageAdvancedOptionsVM.CompressImage);
                    Settings.SetValue("GuiNamespace", "EditSplit", _editImageAdvancedOptionsVM.IsSplitFileChecked);
                    Settings.SetValue("GuiNamespace", "EditSplitSize", _editImageAdvancedOptionsVM.SplitSize);

                    // Progress details are filled in before the asynchronous save is started.
                    SetProgressDetailsDictionary();
                    iMM.SaveToImage(saveImageParameters);
                    // Flagged as soon as the save is started.
                    WriteDataProjectVM.CurrentPlannedOperationFinished = true;
                }
            }
            pageViewAndModelPair.Model.OnShowPage();
        }

        /// <summary>
        /// Progress page rows: image type, the project's planned space string, and the output path.
        /// </summary>
        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values.Add(Localization.GetString("TXT_IMAGE_TYPE") + ":", _editImageAdvancedOptionsVM.CurrentImageType.Value.ToString());
            values.Add(Localization.GetString("DLG_SPAC_HDD_SZ"), WriteDataProjectVM.PlannedSpaceStr);
            values.Add(Localization.GetString("DLG_IMAGE_PATH"), _editImageAdvancedOptionsVM.ImagePath);
            _progressPageVM.OperationDescriptionDictionary = values;
        }

        /// <summary>
        /// Catalogs and clears only after an uncancelled save with result 0 that this wizard
        /// started. The catalog item is created in the root folder, given the output path,
        /// validated, then named. The password checkbox is reset afterwards, guarded because the
        /// options VM exists only after CreatePages.
        /// </summary>
        private void OnCreateEditDataImageFinished(bool bCancelled, int result)
        {
            if (saveImageParameters != null && bCancelled == false && result == 0)
            {
                if (_editImageAdvancedOptionsVM.IsAddToICEnabled)
                {
                    ITreeItems pRootFolder;

                    BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out pRootFolder);

                    IImageCatalog pImageCatalog = BaseApp.daemonEngine.GetImageCatalog();
                    string sOutName;
                    saveImageParameters.GetOutputFileName(out sOutName);
                    ITreeItem pNewItems = null;
                    string newName;

                    // Uses the output file name without extension, made unique in the root folder.
                    pRootFolder.GetUniqueName(Path.GetFileNameWithoutExtension(sOutName), out newName);

                    pImageCatalog.AddItem(pRootFolder, ref pNewItems);

                    IImageInfo pImageInfo;
                    pNewItems.GetImageInfo(out pImageInfo);
                    pImageInfo.Path = sOutName;
                    pImageInfo.Validate();
                    pNewItems.Name = newName;
                }
                ClearProject();
            }
            if (_editImageAdvancedOptionsVM != null)
                _editImageAdvancedOptionsVM.IsSetPasswordChecked = false;
        }

        public override string FeatureGUID
        {
            get { return "new-image"; }
        }

        /// <summary>
        /// Hidden when creating; when editing, shown only while the FeatureGUID feature is not
        /// activated.
        /// </summary>
        public override bool IsVisibleLearnMoreBtn
        {
            get
            {
                if (WizardType == ProjectType.CreateDataImage)
                    return false;
                return !BaseApp.IsFeatureActivated(this.FeatureGUID);
            }
        }


    }
}
