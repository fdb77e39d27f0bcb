/*
 * Runs the device page of a data or audio burn wizard on top of DeviceInfo, whose device, disc
 * type and space members it reads and overrides. RefreshPage runs at construction and on every
 * show: it marks audio burns and refreshes the device display. CanMoveToNextPage sets inline error
 * text for full, wrong-type or non-erasable discs. MoveNextPageCommandExecute repeats the main
 * burn checks with message boxes and records the chosen device's index in BaseApp.CurrentDevice.
 * The space overrides report zero used space when the disc will be erased, and for image projects
 * without a device they base the sizes on the target disc size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static DotNetCommon.BaseAppCore;
using ObneVik.ViewModel.Interfaces;
using System.Windows;
using EngineLib;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;
using ObneVik.Utils;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;



namespace ObneVik.ViewModel.Wizards.Pages
{
    class DataAudioDeviceSelectionVM : DeviceInfo
    {
        private Boolean bProtected = false;
        private Boolean bBootable = false;
        /// <summary>
        /// Set for audio burn wizards by RefreshPage. It makes both navigation checks require a CD
        /// and hides the project type choice.
        /// </summary>
        private Boolean bAudio = false;

        private bool _isEditMode = false;
        public bool IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                if (_isEditMode == value) return;
                _isEditMode = value;
                OnPropertyChanged("IsEditMode");
            }
        }

        /// <summary>
        /// Edit mode only sets the flag. RefreshPage runs right away, so the audio state and device
        /// display are set before the page is first shown.
        /// </summary>
        public DataAudioDeviceSelectionVM(DTWizardBase wizard, bool isBurnMode = true, bool isEditMode = false) 
            : base(wizard, isBurnMode)
        {
            IsEditMode = isEditMode;
            RefreshPage();
        }

        public override void OnShowPage()
        {
            RefreshPage();
            base.OnShowPage();
        }

        private void RefreshPage()
        {
            if (Wizard.WizardType == ProjectType.BurnAudio)
            {
                // Audio burn projects set Finalize and turn on the audio checks in both navigation
                // methods.
                Finalize = true;
                bAudio = true;
            }
            // Re-raising NeedErase makes the view read it again on each refresh.
            OnPropertyChanged("NeedErase");
            RefreshDeviceGraphicalInfo();
        }
        
        public override bool MovePrevPageCommandExecute()
        {
            // Going back discards the current project and then allows the move.
            Wizard.ClearProject();
            return true;
        }

        /// <summary>
        /// Message-box counterpart of CanMoveToNextPage, run in burn mode when moving on. A failure
        /// shows a dialog and returns false.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            if (IsBurnMode)
            {
                long usedSpace = UsedSpace;
                long freeSpace = FreeSpace;

                // UsedSpace already reads 0 when the disc will be erased, so this fires only for a
                // disc that is both written and full.
                if (usedSpace != 0 && freeSpace == 0)
                {
                    DTMessageBox.Show(Wizard.WizardWindow,
                                      Localization.GetString(8238), //DTLite won’t be able to burn the current data configuration since the target disc has no free space.
                                      MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                else
                {
                    if (bAudio)
                        if (!EngineHelper.IsCDDisc(CurrentDiskType))
                        {
                            DTMessageBox.Show(Wizard.WizardWindow,
                                              Localization.GetString(8257), //The image does not contain audio tracks. Please select a CD-Disc device instead and try again.
                                              MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }

                    if (bBootable)
                    {
                        // A bootable project onto a disc that already holds data needs a
                        // rewritable disc.
                        if (usedSpace != 0 && !EngineHelper.IsRWDisc(CurrentDiskType))
                        {
                            DTMessageBox.Show(Wizard.WizardWindow,
                                              Localization.GetString(4369),
                                              MessageBoxButton.OK, MessageBoxImage.Error);  //"The target disc is non erasable", which makes it unusable for this purpose.
                            return false;
                        }
                    }
                }

                // The device is recorded as its position in PhysicalDevices rather than as the
                // object itself.
                BaseApp.CurrentDevice = PhysicalDevices.IndexOf(CurrentPhysicalDevice);
            }

            return base.MoveNextPageCommandExecute();
        }

        /// <summary>
        /// Same early exit as the other pages when the wizard isn't unlocked. Beyond that, only
        /// burn mode is validated here, so image projects go straight to the base checks.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked) return true;

            if (IsBurnMode)
            {
                if (!WizardPageValidations.IsBurnToDiscValid(this)) return false;

                long usedSpace = UsedSpace;
                long freeSpace = FreeSpace;

                if (usedSpace != 0 && freeSpace == 0)
                {
                    ErrorText.TranslationId = 8721; // The selected device has insufficient room for writing the current configuration.
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }
                else
                {
                    if (bAudio && !EngineHelper.IsCDDisc(CurrentDiskType))
                    {
                        ErrorText.TranslationId = 8257; //The image does not contain audio tracks. Please select a CD-Disc device instead and try again.
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }

                    // Audio onto a disc that already holds data is refused unless the disc is
                    // rewritable, with 4369 as the text and 8696 as the description.
                    if (bAudio && usedSpace != 0 && !EngineHelper.IsRWDisc(CurrentDiskType))
                    {
                        ErrorText.TranslationId = 4369;             //"The target disc is non erasable", which makes it unusable for this purpose.
                        ErrorDescription.TranslationId = 8696;      //please select a CD-RW device and try again.
                        ErrorMessageImage = MessageBoxImage.Warning;
                        return false;
                    }
                    // This block applies only while the erase option is shown. An audio project on
                    // a non-empty disc is refused there unless NeedErase is chosen.
                    if (VisibilityNeedErase == Visibility.Visible)
                    {
                        if (NeedErase)
                        {
                            ErrorText.TranslationId = 4369;  //"The target disc is non erasable", which makes it unusable for this purpose.
                            ErrorDescription.TranslationId = 8712; //Changing project configuration is not available for this disc. Please insert a different disc, or select create a copy option.
                            ErrorMessageImage = MessageBoxImage.Information;
                            // With erase chosen, the information message is set and the base is
                            // called with resetErrorState false so that message is kept, leaving
                            // the base class to decide the result.
                            return base.CanMoveToNextPage(false, true);
                        }
                        if (bAudio)
                        {
                            ErrorText.TranslationId = 8723;    //The target disc is non-empty. Please insert a different rewritable disc and select a mode that will erase all the data on the disc before writing.
                            ErrorMessageImage = MessageBoxImage.Warning;
                            return false;
                        }
                    }
                }
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override ViewModelItemIPhysicalDevice CurrentPhysicalDevice
        {
            get { return base.CurrentPhysicalDevice; }
            set
            {
                // Changing the device re-raises the two properties derived from it.
                base.CurrentPhysicalDevice = value;
                OnPropertyChanged("ProjectTypeVisibility");
                OnPropertyChanged("IsCurrentDeviceDTWirtable");
            }
        }      

        /// <summary>
        /// True when the device's vendor and model strings contain the markers tested below. A
        /// missing device or value gives false.
        /// </summary>
        public bool IsCurrentDeviceDTWirtable
        {
            get
            {
                bool result = false;

                if (CurrentPhysicalDevice != null &&
                    CurrentPhysicalDevice.Value != null &&
                    CurrentPhysicalDevice.Value.GetVendor().Contains("JalraLia") &&
                    CurrentPhysicalDevice.Value.GetModel().Contains("VirtualWritable")
                    )
                {
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// The continue/new choice appears only for a plain data project on a rewritable disc that
        /// already holds data and still has room. Any of the three flags, an empty disc, a full
        /// disc or a non-RW disc hides it. UsedSpace reads 0 outside burn mode or when erasing, so
        /// those cases hide it too.
        /// </summary>
        public Visibility ProjectTypeVisibility
        {
            get
            {
                if (bProtected || bBootable || bAudio)
                {
                    return Visibility.Collapsed;
                }

                long usedSpace = UsedSpace;

                if (usedSpace == 0)
                    return Visibility.Collapsed;

                if (usedSpace != 0 && FreeSpace == 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {                    
                    if (!EngineHelper.IsRWDisc(CurrentDiskType))
                    {
                        return Visibility.Collapsed;   
                    }
                }

                return Visibility.Visible;
            }
        }

        protected List<ViewModelItemWithDescription<ProjectContinuationMode>> availableProjectTypes = null;
        public List<ViewModelItemWithDescription<ProjectContinuationMode>> AvailableProjectTypes
        {
            get
            {
                if (availableProjectTypes == null)
                    CreateAvailableProjectTypes();

                return availableProjectTypes;
            }
        }

        /// <summary>
        /// Rebuilds the two options, Continue then New, and subscribes to each before selecting the
        /// first. The selection therefore passes through OnProjectTypeOptionPropertyChanged, taking
        /// CurrentProjectContinuationMode from NotDefined to Continue when IsSelected raises
        /// PropertyChanged. NeedErase is reset to false along the way.
        /// </summary>
        private void CreateAvailableProjectTypes()
        {
            if (availableProjectTypes == null)
                availableProjectTypes = new List<ViewModelItemWithDescription<ProjectContinuationMode>>();

            availableProjectTypes.Clear();
            availableProjectTypes.Add(new ViewModelItemWithDescription<ProjectContinuationMode>(
                                      4797,
                                      4799,
                                      ProjectContinuationMode.Continue));
            availableProjectTypes.Add(new ViewModelItemWithDescription<ProjectContinuationMode>(
                                      4796,
                                      4798,
                                      ProjectContinuationMode.New));

            foreach (ViewModelItemWithDescription<ProjectContinuationMode> item in availableProjectTypes)
                item.PropertyChanged += OnProjectTypeOptionPropertyChanged;

            CurrentProjectContinuationMode = ProjectContinuationMode.NotDefined;
            NeedErase = false;
            availableProjectTypes.ElementAt(0).IsSelected = true;
        }

        /// <summary>
        /// Only an option becoming selected updates the mode; deselection events are ignored.
        /// </summary>
        private void OnProjectTypeOptionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ViewModelItemWithDescription<ProjectContinuationMode> curr = sender as ViewModelItemWithDescription<ProjectContinuationMode>;
            if (curr != null)
                if (curr.IsSelected)
                    CurrentProjectContinuationMode = curr.Value;
        }

        /// <summary>
        /// Image create and edit wizards skip the device refresh.
        /// </summary>
        public override void Refresh()
        {
            if (Wizard.WizardType == ProjectType.EditAudioImage ||
                Wizard.WizardType == ProjectType.EditDataImage ||
                Wizard.WizardType == ProjectType.CreateAudioImage ||
                Wizard.WizardType == ProjectType.CreateDataImage)
                return;
            RefreshDevices();
        }

        /// <summary>
        /// Reports 0 outside burn mode or when the disc will be erased. For example, a rewritable
        /// disc holding 300 MB with NeedErase set counts as empty, which turns off the full-disc
        /// and non-erasable checks that test usedSpace.
        /// </summary>
        public override long UsedSpace
        {
            get
            {
                if (IsBurnMode && !NeedErase)
                    return base.UsedSpace;

                return 0;
            }
        }

        // An image project has no device: it has the room of the disc it is sized for.
        public override long MaxSpace
        {
            get
            {
                if (!IsBurnMode && !IsUsbMode)
                    return ImageTargetDiscSize;
                return base.MaxSpace;
            }
        }

        /// <summary>
        /// For image projects, the whole ImageTargetDiscSize counts as free.
        /// </summary>
        public override long FreeSpace
        {
            get
            {
                if (!IsBurnMode && !IsUsbMode)
                    return MaxSpace;
                return base.FreeSpace;
            }
        }


    }
}
