/*
 * Runs a two-page virtual hard disk wizard: a settings page, then a progress page. Arriving at the
 * progress page through Next stores the page's choices in settings and asks before overwriting an
 * existing file. It then fills a TCreateHDDImage with the size, format, boot record, label and
 * dynamic flag, and fills the progress page's details. Finally it asks dsBusService to create the
 * image, with the progress page receiving the log. When OnCreateVHDFinished reports a success that
 * was not canceled, the handler can add the file to the image catalog and can mount it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.View.SecondaryWindows;
using ElriNex;
using System.Globalization;
using EngineLib;
using DotNetCommon.Utils;
using System.IO;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.ViewModel.Wizards
{
    internal class CreateVHDWizard : DTWizardBase
    {
        private CreateVHDVM vhdPage;
        private ProgressPageVM _progressPageVM;
        /// <summary>
        /// Filled anew on each run, from the settings page, just before the create call.
        /// </summary>
        private TCreateHDDImage imageParams;

        public override string FeatureGUID
        {
            get { return "virtual-hdd"; }
        }


        public CreateVHDWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.CreateVHD)
        {
            // The subscription lasts until Destroy removes it.
            EventAggregator.OnCreateVHDFinished += EventAggregator_OnCreateVHDSucceded;
        }

        public override void Destroy()
        {
            EventAggregator.OnCreateVHDFinished -= EventAggregator_OnCreateVHDSucceded;
            base.Destroy();
        }

        

        protected override void CreatePages()
        {
            base.CreatePages();
            vhdPage = new CreateVHDVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateVHDPage(), vhdPage));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            if (ReferenceEquals(_progressPageVM, pageViewAndModelPair.Model) && BaseApp.NextPressed  )
            {
                // The settings are saved before the overwrite question, so they are kept even when
                // the user goes back.
                Settings.SetString("GuiNamespace", "VHDSize",vhdPage.Size.ToString(CultureInfo.InvariantCulture)); 
                Settings.SetValue("GuiNamespace", "VHDSizeMeasure", (int)vhdPage.SizeMeasurement); 
                Settings.SetValue("GuiNamespace", "VHDDynamicState", Convert.ToInt32(vhdPage.DynamicIsChecked));
                if (!Settings.IsCustomFoldersChecked)
                {
                    // Keeps the folder with its trailing backslash, for example "C:\VHD\disk.vhd"
                    // gives "C:\VHD\"; a path with no backslash gives an empty string, since
                    // LastIndexOf returns -1 and Remove(0) drops everything.
                    Settings.SetString("Config\\CustomFolders", "VHD", vhdPage.ImagePath.Remove(vhdPage.ImagePath.LastIndexOf("\\") + 1));
                }
                Settings.SetValue("GuiNamespace", "HDDTD", (int)vhdPage.VHD_MBR); 
                Settings.SetValue("GuiNamespace", "HDDFS", (int)vhdPage.FileSystem);
                Settings.SetValue("GuiNamespace", "VHDFormatEnabled", Convert.ToInt32(vhdPage.IsFormatting));
                Settings.SetValue("GuiNamespace", "VHDMountAfterCreation", Convert.ToInt32(vhdPage.IsMountAfterCreation));
                Settings.SetString("GuiNamespace", "VHDLabel", vhdPage.DriveLabel);

                if (File.Exists(vhdPage.ImagePath))
                {
                    string msg = Localization.GetString(4389);
                    // The file name shown in the question is the part after the last backslash.
                    msg = msg.Replace("{0}", vhdPage.ImagePath.Split('\\').LastOrDefault());
                    if (DTMessageBox.Show(Localization.GetString(5299), msg,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        // Any answer but Yes returns to the settings page and returns early, so
                        // nothing is created and base.OnShowPage is not called.
                        CurrentPage = pages.FindFirstByModel(vhdPage);
                        return;
                    }
                }

                imageParams = new TCreateHDDImage();
                imageParams.bsFileName = vhdPage.ImagePath;
                // The size is multiplied by 1024 raised to the unit's integer value, for example
                // Size 10 with a unit whose value is 2 gives 10 × 1048576 = 10485760. Math.Pow
                // yields a double, which is cast to long.
                imageParams.nImageSize = vhdPage.Size*(long) Math.Pow(1024, (int) vhdPage.SizeMeasurement);

                if (vhdPage.IsFormatting)
                {
                    imageParams.formatFS = (EHDDFSType) vhdPage.FileSystem;

                    // MBR gives 0 and None gives 1; any other value leaves DriveBootRecord at the
                    // default from new TCreateHDDImage().
                    if (vhdPage.VHD_MBR == BaseApp.HDDTD.MBR)
                    {
                        imageParams.DriveBootRecord = 0;
                    }
                    else if (vhdPage.VHD_MBR == BaseApp.HDDTD.None)
                    {
                        imageParams.DriveBootRecord = 1;
                    }


                    imageParams.bsLabel = vhdPage.DriveLabel;
                }
                else
                {
                    // Without formatting, the file system is enNone and no label is set.
                    imageParams.formatFS = EHDDFSType.enNone;
                }

                imageParams.bDynamicSizeImage = vhdPage.DynamicIsChecked ? 1 : 0;

                // The details are filled before the create call, so the progress page has them
                // from the start.
                SetProgressDetailsDictionary();
                //Causing the WaitDialog to have the Cancel button
                vhdPage.CurrentPlannedOperationFinished = true;
                BaseApp.dsBusService.CreateHDDImage(imageParams, 0, _progressPageVM);
            }
            

            base.OnShowPage(pageViewAndModelPair);
        }

        /// <summary>
        /// Builds the label and value pairs the progress page shows: size, image type, file system
        /// and label only when formatting, then the path. The keys are localized strings, and
        /// Dictionary.Add throws if two of them are equal.
        /// </summary>
        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> operationDetailsDictionary = new Dictionary<string, string>();

            string imageType = Localization.GetString(vhdPage.DynamicIsChecked ? 8449 : 8451); //dynamically : fixed

            // The size text is the number followed by the unit enum's name.
            operationDetailsDictionary.Add(Localization.GetString(5353),vhdPage.Size + " " + vhdPage.SizeMeasurement);
            operationDetailsDictionary.Add(Localization.GetString(5095),imageType);
            if (vhdPage.IsFormatting)
            {
                operationDetailsDictionary.Add(Localization.GetString(4404), vhdPage.FileSystem.ToString());
                operationDetailsDictionary.Add(Localization.GetString(4259), vhdPage.DriveLabel);
            }
            operationDetailsDictionary.Add(Localization.GetString(8454), vhdPage.ImagePath);

            _progressPageVM.OperationDescriptionDictionary = operationDetailsDictionary;
        }

        /// <summary>
        /// Both follow-ups need a result that was not canceled and a result of 0: adding to the
        /// catalog also needs its option on, and mounting needs its own option.
        /// </summary>
        private void EventAggregator_OnCreateVHDSucceded(bool bCancelled, int result)
        {
            if (!bCancelled && Convert.ToBoolean(vhdPage.IsAddToICEnabled) && result == 0)
            {
                ITreeItems root;
                BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out root);
                IImageCatalog imageCatalog = BaseApp.daemonEngine.GetImageCatalog();
                ITreeItem item = null;

                string uniqueName="";
                // The catalog name is the image file name with the numbering in braces and the
                // extension removed, made unique in the root folder.
                root.GetUniqueName(System.IO.Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(vhdPage.ImagePath)), out uniqueName);
                imageCatalog.AddItem(root, ref item);

                IImageInfo info;
                item.GetImageInfo(out info);
                info.Path = vhdPage.ImagePath;
                info.Validate();
                item.Name = uniqueName;
            }

            if (!bCancelled && vhdPage.IsMountAfterCreation && result ==0)
            {
                var param = "";
                // The mount option string is a serialized map holding one HDDType pair, Fixed or
                // Removable, taken from the page.
                var map = new SerializableMap();
                map.AddPair("HDDType", vhdPage.MountAsFixedHDD ? BaseApp.HDDType.Fixed.ToString() : BaseApp.HDDType.Removable.ToString());
                map.SaveMap(out param);

                // The wait dialog is shown before Mount is called, with DevicesViewModel.Instance
                // passed to Mount as the receiver.
                WaitDialog.ShowDialogStatic(Localization.GetString(4225), null, null, false, false, null);
                BaseApp.deviceManager.Mount(vhdPage.ImagePath, null, 0, TDeviceEmulationType.etStandard, ObneVik.ViewModel.DevicesViewModel.Instance, param);
            }
        }
    }
}
