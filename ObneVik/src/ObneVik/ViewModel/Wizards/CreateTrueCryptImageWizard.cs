/*
 * Creates an encrypted HDD image through two wizard pages: a settings page and a progress page.
 * When the progress page is reached via Next, OnShowPage stores the choices in settings, asks
 * before overwriting an existing file, fills a TCreateHDDImage and hands it to the bus service
 * together with the progress page. The finished handler, attached in the constructor and detached
 * in Destroy, can add the image to the catalog and mount it, reading the settings page again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObneVik.Utils;
using Microsoft.Win32;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using ElriNex;
using System.Windows;
using ObneVik.View.SecondaryWindows;
using System.IO;
using EngineLib;
using DotNetCommon.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.ViewModel.Wizards
{
    class CreateTrueCryptImageWizard : DTWizardBase
    {
        CreateTrueCryptVM trueCryptPage;
        ProgressPageVM _progressPageVM;
        WizardPageViewAndModel CreateTrueCryptViewModelPair;

        /// <summary>
        /// Filled anew each time the progress page starts a creation.
        /// </summary>
        TCreateHDDImage imageParams;

        public CreateTrueCryptImageWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.CreateTrueCryptImage)
        {
            EventAggregator.OnCreateTrueCryptFinished += EventAggregator_OnCreateTrueCryptSucceded;
        }

        public override void Destroy()
        {
            EventAggregator.OnCreateTrueCryptFinished -= EventAggregator_OnCreateTrueCryptSucceded;
            base.Destroy();
        }

        /// <summary>
        /// Adds the settings page, then the progress page, after the base pages.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();
            
            trueCryptPage = new CreateTrueCryptVM(this);
            pages.Add(CreateTrueCryptViewModelPair = new WizardPageViewAndModel(() => WizardViewFactory.CreateTCPage(), trueCryptPage));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        /// <summary>
        /// Only a progress page shown after Next starts work; if the user declines overwriting, the
        /// wizard returns to the settings page and base.OnShowPage is skipped.
        /// </summary>
        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            if (this._progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                // Settings are stored before the overwrite check, so they persist even when the
                // user backs out. The folder is the path up to and including its last backslash,
                // or empty without one.
                if (!Settings.IsCustomFoldersChecked)
                {
                    Settings.SetString("Config\\CustomFolders", "TC", trueCryptPage.ImagePath.Remove(trueCryptPage.ImagePath.LastIndexOf("\\") + 1));
                }
                // The size is written with the invariant culture, so its text form does not depend
                // on the current culture.
                Settings.SetString("GuiNamespace", "TCSize", trueCryptPage.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Settings.SetValue("GuiNamespace", "TCSizeMeasure", (int)trueCryptPage.SizeMeasurement);
                Settings.SetValue("GuiNamespace", "TCHDDFS", (int)trueCryptPage.FileSystem);
                Settings.SetValue("GuiNamespace", "TCFormatEnabled", Convert.ToInt32(trueCryptPage.IsFormatting));
                Settings.SetValue("GuiNamespace", "TCMountAfterCreation", Convert.ToInt32(trueCryptPage.IsMountAfterCreation));
                Settings.SetString("GuiNamespace", "TCLabel", trueCryptPage.DriveLabel);

                if (File.Exists(trueCryptPage.ImagePath))
                {
                    string sMessage = Localization.GetString("DLG_BODY_FILE_ALREADY_EXIST");
                    // The {0} placeholder becomes the file name, the text after the last
                    // backslash.
                    sMessage = sMessage.Replace("{0}", trueCryptPage.ImagePath.Split('\\').LastOrDefault());
                    if (DTMessageBox.Show(Localization.GetString("DLG_TITLE_FILE_ALREADY_EXIST"), sMessage, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        // Any answer but Yes moves back to the settings page and starts nothing.
                        CurrentPage = pages.FindFirstByModel(trueCryptPage);
                        return;
                    }
                }

                imageParams = new TCreateHDDImage();

                imageParams.bsFileName = trueCryptPage.ImagePath;
                // Bytes are Size times 1024 to the power of the unit's integer value; with Size 5
                // and a unit value of 2 this is 5 × 1048576 = 5242880.
                imageParams.nImageSize = trueCryptPage.Size * (long)Math.Pow(1024, (int)trueCryptPage.SizeMeasurement);
                // Without formatting the file system is enNone and no label is passed.
                if (trueCryptPage.IsFormatting)
                {
                    imageParams.formatFS = (EHDDFSType)trueCryptPage.FileSystem;
                    imageParams.bsLabel = trueCryptPage.DriveLabel;
                }
                else
                {
                    imageParams.formatFS = EHDDFSType.enNone;
                }
                // Fixed values: encrypted, no quick format, DriveBootRecord 1.
                imageParams.bCrypted = 1;
                imageParams.nCryptAlgId = trueCryptPage.CryptAlgorithm.Value;
                imageParams.nHashAlgId = trueCryptPage.HashAlgorithm.Value;
                imageParams.bsPassword = trueCryptPage.Password;
                imageParams.bQuickFormat = 0;
                imageParams.DriveBootRecord = 1;
                // Key files are joined with a semicolon after each, so a and b give "a;b;"; an
                // empty list gives an empty string.
                String sKeyFile = "";
                foreach (string s in trueCryptPage.KeyFilesItemsCollection)
                {
                    sKeyFile += s;
                    sKeyFile += ";";
                }
                imageParams.bsKeyfiles = sKeyFile;

                SetProgressDetailsDictionary();
                trueCryptPage.CurrentPlannedOperationFinished = true;

                // Creation is reported as a single stage, stage 1 of 1.
                _progressPageVM.SetMaxStages(1);
                _progressPageVM.SetCurrentStage(1);

                // Started only after the details and the planned-operation flag are set.
                BaseApp.dsBusService.CreateHDDImage(imageParams, 0, _progressPageVM);
            }
          
            base.OnShowPage(pageViewAndModelPair);
           
        }

        /// <summary>
        /// Rows for the progress page: size with its unit name, file system and label only when
        /// formatting, and the image path.
        /// </summary>
        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values.Add(Localization.GetString("DLG_SPAC_HDD_SZ"), trueCryptPage.Size + " " + trueCryptPage.SizeMeasurement);
            if (trueCryptPage.IsFormatting)
            {
                values.Add(Localization.GetString("DLG_FORMAT_TO"), trueCryptPage.FileSystem.ToString());
                values.Add(Localization.GetString("DLG_LABEL"), trueCryptPage.DriveLabel);
            }
            values.Add(Localization.GetString("DLG_IMAGE_PATH"), trueCryptPage.ImagePath);
            _progressPageVM.OperationDescriptionDictionary = values;
        }

        /// <summary>
        /// Both actions need an uncancelled run with result 0 and are independent of each other.
        /// The catalog item is named from the image path without extension, after
        /// GetFileNameWithoutNumerationInBraces, made unique under the root. Mounting packs the key
        /// file list and a removable HDD type into a serialized map, shows a wait dialog, then
        /// mounts with the page's password.
        /// </summary>
        void EventAggregator_OnCreateTrueCryptSucceded(bool bCancelled, int result)
        {			
            if (bCancelled == false && Convert.ToBoolean(trueCryptPage.IsAddToICEnabled) == true && result == 0)
            {				
                ITreeItems pRootFolder;
                BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out pRootFolder);								
                IImageCatalog pImageCatalog = BaseApp.daemonEngine.GetImageCatalog();
                ITreeItem pNewItems = null;
                string newName;
                
                pRootFolder.GetUniqueName(Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(trueCryptPage.ImagePath)), out newName);			
                
                pImageCatalog.AddItem(pRootFolder, ref pNewItems);

                IImageInfo pImageInfo;
                pNewItems.GetImageInfo(out pImageInfo);
                pImageInfo.Path = trueCryptPage.ImagePath;
                pImageInfo.Validate();
                pNewItems.Name = newName;								
			}
			
            if (bCancelled == false && trueCryptPage.IsMountAfterCreation == true && result == 0)
		    {
                string sEmbededHash = "";
                string sKeyPath = "";
                foreach (string s in trueCryptPage.KeyFilesItemsCollection)
                {
                    sKeyPath += s;
                    sKeyPath += ";";
                }
                // The map text produced by SaveMap is passed to Mount as its last argument,
                // alongside standard emulation and the devices view model.
                var map = new SerializableMap();
                map.AddPair("HDDType", BaseApp.HDDType.Removable.ToString());
                map.AddPair("KeyPath", sKeyPath);
                map.SaveMap(out sEmbededHash);
                WaitDialog.ShowDialogStatic(Localization.GetString("DLG_MOUNT_TRUE_CRYPT_PART"), null, null, false, false, null);
				
				BaseApp.deviceManager.Mount(trueCryptPage.ImagePath, trueCryptPage.Password,
                    0, TDeviceEmulationType.etStandard, ObneVik.ViewModel.DevicesViewModel.Instance, sEmbededHash);
		    }
        }
		
		public override string FeatureGUID
        {
            get { return "virtual-hdd"; }
        }
    }
}
