/*
 * The operation wizards of the home host: which wizard each ProjectType makes (CreateWizard), and the Create*Wizard
 * calls of the main window (command line) and of the catalogs. The bodies come from the older wizard host
 * (DTWizardViewModel), which the program never created.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DotNetCommon.ViewModel.Wizards.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ObneVik.Utils;
using ObneVik.View.WizardCatalogs;
using ObneVik.ViewModel.Wizards;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.MainWindow
{
    public partial class DTLiteUltraWizardHost
    {
        public override bool CreateWizard(ProjectType type, out DTWizardBase wizard)
        {
            switch (type)
            {
                case ProjectType.BurnImage: wizard = new BurnImageWizard(this); break;
                case ProjectType.GrabImage: wizard = new MakeDiscImageWizard(this); break;
                case ProjectType.CopyDisc: wizard = new CopyDiscWizard(this); break;
                case ProjectType.EraseDisc: wizard = new EraseDiscWizard(this); break;
                case ProjectType.CreateVHD: wizard = new CreateVHDWizard(this); break;
                case ProjectType.ConvertImage: wizard = new ConverterWizard(this); break;
                case ProjectType.WriteProtectedData: wizard = new ProtectedDataWizard(this); break;
                case ProjectType.CreateRAMDisc: wizard = new CreateRAMDiscWizard(this); break;
                case ProjectType.WriteImageUSB: wizard = new WriteBootImageToUSBWizard(this); break;
                case ProjectType.CreateTrueCryptImage: wizard = new CreateTrueCryptImageWizard(this); break;
                case ProjectType.WritableROM: wizard = new WritebleROMWizard(this); break;
                case ProjectType.CreateDataImage: wizard = new CreateDataImageWizard(this, false); break;
                case ProjectType.CreateAudioImage: wizard = new CreateAudioImageWizard(this, false); break;
                case ProjectType.EditDataImage: wizard = new CreateDataImageWizard(this, true); break;
                case ProjectType.EditAudioImage: wizard = new CreateAudioImageWizard(this, true); break;
                case ProjectType.DriveCreate: wizard = new AddDriveWizard(this); break;
                case ProjectType.AddNetworkDevice:
                case ProjectType.NetDevices: wizard = new AddNetworkDeviceWizard(this, type); break;
                case ProjectType.BurnData: wizard = new BurnDataDiscWizard(this); break;
                case ProjectType.BurnAudio: wizard = new BurnAudioDiscWizard(this); break;
                case ProjectType.ScanThisPC: wizard = new ScanThisPCWizard(this); break;
                case ProjectType.AdvancedMount:
                case ProjectType.pjtAdvancedISOMountWizard:
                case ProjectType.pjtAdvancedVHDMountWizard: wizard = new AdvancedMountWizard(this, type); break;
                case ProjectType.pjtBackupWizard:
                case ProjectType.pjtNetworkJobBiz: wizard = new BackupWizard(this, type); break;
                case ProjectType.PreferencesGeneral:
                case ProjectType.PreferencesIntegration:
                case ProjectType.PreferencesProxy:
                case ProjectType.PreferencesConfirms:
                case ProjectType.PreferencesCusFolders: wizard = new PreferencesWizard(this, type); break;
                default: wizard = null; break;
            }
            return wizard != null;
        }

        /// <summary>
        /// Shows the wizard of the type from its first page. With a name id, a wizard whose current work may not be
        /// dropped is left as it is: a message names it and null is returned.
        /// </summary>
        private DTWizardBase RestartWizard(ProjectType type, int nameId)
        {
            DTWizardBase wizard = GetCurrentOrCreateNewWizard(type);
            if (wizard == null)
            {
                return null;
            }
            if (nameId != 0 && !wizard.CanClose())
            {
                DTMessageBox.Show(Localization.GetString(8825).Replace("{0}", Localization.GetString(nameId)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return null;
            }
            wizard.CurrentPage = wizard.FirstPage;
            ActivateWizard(wizard);
            return wizard;
        }

        public void CreateBurnWizard(string imagePath)
        {
            DTWizardBase wizard = RestartWizard(ProjectType.BurnImage, 8054);
            if (wizard != null)
            {
                ((BurnImageVM)wizard.FirstPage.Model).ImagePath = imagePath;
            }
        }

        public void CreateConvertWizard(StringCollection imagesPath)
        {
            DTWizardBase wizard = RestartWizard(ProjectType.ConvertImage, 8602);
            if (wizard != null)
            {
                ConverterParamsVM page = (ConverterParamsVM)wizard.FirstPage.Model;
                page.SourceItemsCollection.Clear();
                foreach (string imagePath in imagesPath)
                {
                    // Through the ImagePath setter, so each path is validated as the page does for a typed one.
                    page.ImagePath = imagePath;
                }
            }
        }

        /// <summary>Opens the data image or the audio image editor, as the image holds data or audio.</summary>
        public void CreateEditImageWizard(string imagePath, ProjectType type)
        {
            EngineLib.IImageInfo imageInfo;
            BaseApp.daemonEngine.GetImageInfo(imagePath, out imageInfo);
            bool isAudio = imageInfo.GetMediaInfo().GetAudioLen() != 0;
            DTWizardBase wizard = RestartWizard(isAudio ? ProjectType.EditAudioImage : ProjectType.EditDataImage, 8826);
            if (wizard == null)
            {
                return;
            }
            if (wizard is CreateDataImageWizard)
            {
                ((CreateDataImageWizard)wizard).WriteDataProjectVM.Clear();
                ((CreateDataImageWizard)wizard).WriteDataProjectVM.OnImageImport(imagePath, true);
            }
            else
            {
                ((CreateAudioImageWizard)wizard)._audioProjectVM.Clear();
                ((CreateAudioImageWizard)wizard)._audioProjectVM.AddFiles(0, new StringCollection { imagePath });
            }
            // The output is the source path with the extension of the chosen image type.
            EditImageAdvancedOptionsVM options = (EditImageAdvancedOptionsVM)wizard.CurrentPage.Model.LinkedViewModelVM;
            options.ImagePath = EngineHelper.AddChangeExtension(imagePath, options.CurrentImageTypeStr);
        }

        public void CreateCreateImageWizard(StringCollection paths)
        {
            DTWizardBase wizard = RestartWizard(ProjectType.CreateDataImage, 0);
            if (wizard != null && paths.Count > 0)
            {
                ((CreateDataImageWizard)wizard).WriteDataProjectVM.AddFiles(paths);
            }
        }

        public void CreateGrabDiskWizard(string devicePath)
        {
            DTWizardBase wizard = RestartWizard(ProjectType.GrabImage, 0);
            if (wizard != null && !string.IsNullOrEmpty(devicePath))
            {
                // The disc is read from the drive the command line names (by its letter); another keeps the page's own.
                MakeDiscImageVM page = (MakeDiscImageVM)wizard.FirstPage.Model;
                page.CurrentPhysicalDevice = page.PhysicalDevices.FirstOrDefault(device => char.ToUpperInvariant((char)device.Value.GetLetter()) == char.ToUpperInvariant(devicePath[0])) ?? page.CurrentPhysicalDevice;
            }
        }

        /// <summary>The RAM wizard keeps its page: a mount still running is the silent try's own case.</summary>
        public void CreateRamWizard(string imagePath)
        {
            DTWizardBase wizard = GetCurrentOrCreateNewWizard(ProjectType.CreateRAMDisc);
            if (wizard != null)
            {
                ActivateWizard(wizard);
                ((CreateRAMDiscWizard)wizard).TryCreateRamSilent(imagePath);
            }
        }

        public void CreateScanThisPCWizard()
        {
            RestartWizard(ProjectType.ScanThisPC, 9040);
        }

        public void CreateBootableUSBWizard(string imagePath)
        {
            DTWizardBase wizard = RestartWizard(ProjectType.WriteImageUSB, 0);
            if (wizard != null)
            {
                ((WriteBootImageToUSBWizard)wizard).SetImagePath(imagePath);
            }
        }

        /// <summary>
        /// Puts the wizards' launchers into the catalogs (as CreateWizardCatalogs lists them: Main, Drives, Preferences,
        /// NewImage, DiscBurn, VirtualHDD, USB), each catalog behind its licence gate (Learn more / Unlock). The main
        /// and preferences catalogs have their own views.
        /// </summary>
        private void FillWizardCatalogs()
        {
            FillWizardCatalog(_wizardCatalogs[1], WizardCatalogType.Drives, ProjectType.AdvancedMount, ProjectType.AddNetworkDevice);
            FillWizardCatalog(_wizardCatalogs[3], WizardCatalogType.ImageEditor, ProjectType.GrabImage, ProjectType.ConvertImage, ProjectType.CreateDataImage, ProjectType.CreateAudioImage);
            FillWizardCatalog(_wizardCatalogs[4], WizardCatalogType.Burn, ProjectType.BurnImage, ProjectType.BurnData, ProjectType.BurnAudio, ProjectType.CopyDisc, ProjectType.EraseDisc);
            FillWizardCatalog(_wizardCatalogs[5], WizardCatalogType.VHD, ProjectType.CreateVHD, ProjectType.CreateTrueCryptImage, ProjectType.CreateRAMDisc, ProjectType.WritableROM);
            FillWizardCatalog(_wizardCatalogs[6], WizardCatalogType.USB, ProjectType.WriteImageUSB, ProjectType.WriteProtectedData);
        }

        private void FillWizardCatalog(WizardCatalogBase catalog, WizardCatalogType catalogType, params ProjectType[] wizards)
        {
            StackPanel launchers = new StackPanel();
            foreach (ProjectType type in wizards)
            {
                FilteredWizard wizard = new FilteredWizard(type, this);
                launchers.Children.Add(new Button { Content = wizard.WizardName, Command = wizard.LaunchCommand });
            }
            // The type of the first wizard is set first: the USB catalog gates its buttons by it.
            catalog.Content = new WizardCatalogContainerUserControl { ProjectType = wizards[0], WizardCatalogType = catalogType, Column1 = launchers };
        }
    }
}
