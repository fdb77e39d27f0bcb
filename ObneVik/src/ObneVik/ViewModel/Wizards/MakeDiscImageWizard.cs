/*
 * Runs a two-page wizard that makes an image of a disc: a settings page, then a progress page.
 * Arriving at the progress page through Next stores the folder and image type, then builds grab
 * parameters for the device, output file and speed. When advanced options are on, it also adds the
 * cleanup, compression, split, password, device and profile options and stores them in settings.
 * It then starts an asynchronous grab, with the progress page receiving the log. The parameters
 * are kept in a field so the finish handler can read the output name back when it adds the image
 * to the catalog.
 */
using System;
using System.IO;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Base;
using EngineLib;
using Localization = ObneVik.Localization;
using DotNetCommon.Utils;

namespace ObneVik.ViewModel.Wizards
{
    internal class MakeDiscImageWizard : DTWizardBase
    {
        private WizardPageViewAndModel GrabDiscPropertiesViewModelPair;
        private ProgressPageVM _progressPageVM;
        public MakeDiscImageVM MakeDiscImageVm;
        /// <summary>
        /// Stays null until a grab has been set up; the finish handler checks for this.
        /// </summary>
        private IGrabParameters grabParameters;

        /// <summary>
        /// Forwards to the settings page's AdvancedOptionsEnabled in both directions.
        /// </summary>
        public bool AdvancedParamsPageShouldBeShown
        {
            get { return MakeDiscImageVm.AdvancedOptionsEnabled; }
            set { MakeDiscImageVm.AdvancedOptionsEnabled = value; }
        }

        public MakeDiscImageWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.GrabImage)
        {
            EventAggregator.OnMakeDiscImageFinished += EventAggregator_OnMakeDiscImageSucceded;
        }

        public override void Destroy()
        {
            EventAggregator.OnMakeDiscImageFinished -= EventAggregator_OnMakeDiscImageSucceded;
            base.Destroy();
        }

        protected override void CreatePages()
        {
            base.CreatePages();
            MakeDiscImageVm = new MakeDiscImageVM(this);
            pages.Add(GrabDiscPropertiesViewModelPair = new WizardPageViewAndModel(() => WizardViewFactory.CreateGrabDiscPage(), MakeDiscImageVm));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The grab starts only when the progress page is reached through Next.
            if (ReferenceEquals(_progressPageVM, pageViewAndModelPair.Model) && BaseApp.NextPressed)
            {
                if (!Settings.IsCustomFoldersChecked)
                {
                    // Keeps the folder part of the image path with its trailing backslash, unless
                    // custom folders are set.
                    Settings.SetString("Config\\CustomFolders", "Images", MakeDiscImageVm.ImagePath.Remove(MakeDiscImageVm.ImagePath.LastIndexOf("\\") + 1));
                }

                Settings.SetValue("GuiNamespace", "MakeImageType", (int)MakeDiscImageVm.CurrentImageType.Value);

                IMediaManager media = BaseApp.daemonEngine.GetMediaManager();
                media.CreateGrabParameters(out grabParameters);
                grabParameters.SetDevice(MakeDiscImageVm.CurrentPhysicalDevice.Value);
                grabParameters.SetOutputFileName(MakeDiscImageVm.ImagePath);
                grabParameters.SetSpeed(MakeDiscImageVm.CurrentSpeed.Value);
                grabParameters.SetAsynchronous(1);
                grabParameters.SetLogHandler(_progressPageVM);

                // Every option in this block, and the settings it saves, applies only when
                // advanced options are on; otherwise only the device, file, speed and log handler
                // are set.
                if (MakeDiscImageVm.AdvancedOptionsEnabled)
                {
                    grabParameters.SetDeleteImageOnError(MakeDiscImageVm.DeleteOnFailure);

                    //Compress the result image if advanced settings are enabled
                    if (MakeDiscImageVm.CompressImageEnabled)
                    {
                        grabParameters.SetCompress(MakeDiscImageVm.CompressImage);
                    }

                    //Split file, if advanced settings are enabled and user checked it
                    if (MakeDiscImageVm.IsSplitFileEnabled)
                    {
                        // The split flag goes in as 0 or 1, together with the size cast to int.
                        grabParameters.SetSplitInfo(Convert.ToInt32(MakeDiscImageVm.IsSplitFileChecked), (int)MakeDiscImageVm.SplitSize);
                    }

                    //Encrypt the result image file, if user checked it
                    if (Convert.ToBoolean(MakeDiscImageVm.IsSetPasswordChecked) && MakeDiscImageVm.IsSetPasswordEnabled)
                    {
                        grabParameters.SetPassword(Convert.ToInt32(MakeDiscImageVm.IsSetPasswordChecked), MakeDiscImageVm.Password);
                    }

                    // A lock or exclusive-open choice whose control is disabled is sent as 0,
                    // whatever the page holds.
                    int lockValue = (MakeDiscImageVm.LockMediaEnabled ? MakeDiscImageVm.LockMedia : 0);
                    int exclusiveValue = (MakeDiscImageVm.OpenDeviceExclusiveEnabled ? MakeDiscImageVm.OpenDeviceExclusive : 0);
                    grabParameters.SetDeviceAdditionalOptions(lockValue, exclusiveValue);

                    if (MakeDiscImageVm.ProfilesEnabled)
                    {
                        // SetProfileParameters runs before CurrentImagingProfile is read and
                        // passed to SetProfile.
                        MakeDiscImageVm.SetProfileParameters();

                        grabParameters.SetProfile(MakeDiscImageVm.CurrentImagingProfile);
                    }

                    Settings.SetValue("GuiNamespace", "MakeCompress", MakeDiscImageVm.CompressImage);
                    Settings.SetValue("GuiNamespace", "MakeDeleteOnFail", MakeDiscImageVm.DeleteOnFailure);
                    Settings.SetValue("GuiNamespace", "MakeSplit", MakeDiscImageVm.IsSplitFileChecked);
                    Settings.SetValue("GuiNamespace", "MakeSplitSize", MakeDiscImageVm.SplitSize);
                    Settings.SetValue("GuiNamespace", "MakeLockMedia", MakeDiscImageVm.LockMedia);
                    Settings.SetValue("GuiNamespace", "MakeOpenExclusive", MakeDiscImageVm.OpenDeviceExclusive);
                    Settings.SetValue("GuiNamespace", "MakeNumberOfRetries", MakeDiscImageVm.NumberOfRetries);
                    // The existing comment names the reader; the bool is stored as 0 or 1.
                    Settings.SetValue("GuiNamespace", "MakeIgnoreBad", Convert.ToInt32(MakeDiscImageVm.SkipBadBlocks)); // read back into SkipBadBlocks
                }

                // The flag that adds the Cancel button is set only after GrabImage has been
                // called.
                media.GrabImage(grabParameters);

                //Causing the WaitDialog to have the Cancel button
                MakeDiscImageVm.CurrentPlannedOperationFinished = true;
            }

            base.OnShowPage(pageViewAndModelPair);

        }


        /// <summary>
        /// The output name is read back from the grab parameters, not from the page, before the
        /// catalog entry is made. IsSetPasswordChecked is reset to false in every case, whether or
        /// not anything was added.
        /// </summary>
        private void EventAggregator_OnMakeDiscImageSucceded(bool bCancelled, int result)
        {
            if ( grabParameters != null && !bCancelled && MakeDiscImageVm.IsAddToICEnabled && result == 0)
            {
                ITreeItems root;
                BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out root);
                IImageCatalog imageCatalog = BaseApp.daemonEngine.GetImageCatalog();

                string destination;
                grabParameters.GetOutputFileName(out destination);

                ITreeItem item = null;
                string uniqueName;
                root.GetUniqueName(System.IO.Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(destination)), out uniqueName);
                imageCatalog.AddItem(root, ref item);

                IImageInfo info;
                item.GetImageInfo(out info);
                info.Path = destination;
                
                //force fields in Image Information to update
                info.Validate();

                item.Name = uniqueName;
            }

            MakeDiscImageVm.IsSetPasswordChecked = false;
        }

        /// <summary>
        /// Reports this wizard as fully unlocked when the "new-image" feature is activated, a
        /// different key from the other wizards shown.
        /// </summary>
        public override bool FullyUnlocked
        {
            get { return BaseApp.IsFeatureActivated("new-image"); }
        }
       
    }
}
