/*
 * Hosts the home area's wizards and wizard catalogs. Catalog views are built lazily on first
 * access to WizardCatalogs, and the selected catalog is exposed with change notification. The
 * public Create methods pick a wizard type, create or reuse it through the base host, set its
 * input and first page, and activate it; the network backup path first checks the license feature.
 * A handler subscribed when the wizard dictionary is created adds or updates an entry in the
 * engine's image catalog after writable-image creation succeeds.
 */
using System;
using ObneVik.View.WizardCatalogs;
using System.Collections.Generic;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.ImageCatalog.Items.Base;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Wizards;
using DotNetCommon;
using DotNetCommon.Licensing;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards;
using DotNetCommon.Utils;
using ObneVik.Utils;
using ObneVik.ViewModel;
using ObneVik.ViewModel.Wizards.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using System.Windows;
using JalraLia.NET.Common.Localization;
using DotNetCommon.Structs;

namespace ObneVik.MainWindow
{
    public partial class DTLiteUltraWizardHost : DTWizardHostBase
    {
        /// <summary>
        /// Null until WizardCatalogs is first read.
        /// </summary>
        private List<WizardCatalogBase> _wizardCatalogs;
        private WizardCatalogBase _currentWizardCatalog;

        /// <summary>
        /// Holds the task list passed to the most recent CreateBackupWizard call.
        /// </summary>
        public SortableObservableCollection<ItemModel> _backupTasks;

        public List<WizardCatalogBase> WizardCatalogs
        {
            get
            {
                if (_wizardCatalogs == null)
                {
                    CreateWizardCatalogs();
                }

                return _wizardCatalogs;
            }
        }

        /// <summary>
        /// Hides the base property with new, so code typed as the base host reads the base member,
        /// not this one. Assigning the current value again raises no PropertyChanged.
        /// </summary>
        public new WizardCatalogBase CurrentWizardCatalog
        {
            get { return _currentWizardCatalog; }
            set
            {
                if (Equals(value, _currentWizardCatalog))
                {
                    return;
                }

                _currentWizardCatalog = value;
                OnPropertyChanged("CurrentWizardCatalog");
            }
        }

        public override string ToString()
        {
            return "Home";
        }

        public void CreateAdvancedMountWizard(String imagePath)
        {
            // A hard-disk image path selects the VHD mount wizard, any other path the ISO one; the
            // cast relies on ActivateWizard having made the chosen wizard current.
            ActivateWizard(EngineHelper.IsHDD(imagePath) ? ProjectType.pjtAdvancedVHDMountWizard : ProjectType.pjtAdvancedISOMountWizard);
            ((AdvancedMountWizard)CurrentWizard).SetImagePath(imagePath);
        }

        /// <summary>
        /// Without the activated feature, a message box offers it, and OK leads to a trial when
        /// possible or to purchase otherwise; no wizard opens on that path.
        /// </summary>
        public void CreateNetworkBackupWizard(NetworkDevice device)
        {
            if (!BaseApp.IsFeatureActivated("catch"))
            {
                LicenseViewModel.Feature licFeature = BaseApp.GetFeatureByGUID("catch");
                if (DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(6624), DTLocalization.GetString(8973).Replace("{0}", licFeature.GetBigName()),
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, DTLocalization.GetString(9120), false) == MessageBoxResult.OK)
                {
                    if (BaseApp.FeatureCanBeTrial("catch"))
                    {
                        BaseApp.TryFeature("catch");
                    }
                    else
                    {
                        BaseApp.BuyFeature("catch");
                    }
                }
            }
            else
            {
                DTWizardBase wizard;

                // An existing network job wizard is destroyed first, so the new one starts fresh,
                // bound to this device, instead of keeping earlier state.
                if (Wizards.ContainsKey(ProjectType.pjtNetworkJobBiz))
                {
                    DestroyWizard(Wizards[ProjectType.pjtNetworkJobBiz]);
                }

                CreateWizard(ProjectType.pjtNetworkJobBiz, out wizard);
                ((BackupWizard)wizard).SetNetworkDevice(device);
                wizard.CurrentPage = wizard.Pages[0];
                ActivateWizard(wizard);
            }
        }

        /// <summary>
        /// A non-null item edits an existing backup, while null starts a new task with the network
        /// job wizard at its first page. Editing proceeds only if the returned wizard reports it
        /// can close; otherwise a warning is shown. A plain backup item opens page 0. A network
        /// item opens page 1 only when SetNetworkBackupItem accepts it; otherwise nothing is shown.
        /// </summary>
        public void CreateBackupWizard(SortableObservableCollection<ItemModel> backupTasks, BaseBackupItem backupItem)
        {
            _backupTasks = backupTasks;

            DTWizardBase backupContentWizard = GetCurrentOrCreateNewWizard(backupItem != null ? ProjectType.pjtBackupWizard : ProjectType.pjtNetworkJobBiz);

            if (backupItem != null)
            {
                if (backupContentWizard.CanClose())
                {
                    CurrentWizard = backupContentWizard;
                    if (backupItem is BackupItem)
                    {
                        ((BackupWizard)backupContentWizard).SetBackupItem((BackupItem)backupItem);
                        CurrentWizard.CurrentPage = CurrentWizard.Pages[0]; // initial
                        CurrentWizard.OnShowPage(CurrentWizard.CurrentPage, null); // show initial page
                        EventAggregator.FireShowWizardPanel();
                    }
                    else if (backupItem is NetworkBackupItem && ((BackupWizard)backupContentWizard).SetNetworkBackupItem((NetworkBackupItem)backupItem))
                    {
                        CurrentWizard.CurrentPage = CurrentWizard.Pages[1]; // initial
                        CurrentWizard.OnShowPage(CurrentWizard.CurrentPage, null); // show initial page
                        EventAggregator.FireShowWizardPanel();
                    }
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}", DTLocalization.GetString(6069)),
                       MessageBoxButton.OK, MessageBoxImage.Warning, null, false, MessageBoxResult.None);
                }            
            }
            else
            {
                backupContentWizard.CurrentPage = backupContentWizard.Pages[0]; // initial
                ActivateWizard(backupContentWizard);
            }
        }

        #region Wizards

        /// <summary>
        /// Starts with an empty wizard dictionary and subscribes the image catalog handler.
        /// </summary>
        protected override void CreateWizards()
        {           
            _wizards = new Dictionary<ProjectType, DTWizardBase>();

            InitWizardEvents();
        }

        private void InitWizardEvents()
        {
            // The TrueCrypt and VHD wizards add their new image to the catalog themselves.
            EventAggregator.OnWritableRomCreationFinished += EventAggregator_WritableRomSucceded;
        }

        /// <summary>
        /// Acts only when creation was not cancelled, ShouldAddImageToIC is set and the result is
        /// 0. The item is looked up in the root folder by file path. If absent, its name comes from
        /// the file name without extension, made unique in the root folder (a path ending in
        /// disk.iso gives "disk"), and a new item is added; an existing item keeps its name. Either
        /// way the image info is pointed at the path, marked as a virtual burner and validated.
        /// </summary>
        private void EventAggregator_WritableRomSucceded(DTWizardBase Wizard, bool bCancelled, int result)
        {
            var writableRomVM = ((WritebleROMWizard)Wizard).WritableRomVM;

            if (!bCancelled && Convert.ToBoolean(writableRomVM.ShouldAddImageToIC) && result == 0)
            {
                var engine = EngineHelper.DaemonEngine;
                var ic = engine.GetImageCatalog();
                EngineLib.ITreeItems rootNode;
                ic.GetRootFolder(out rootNode);

                var catalog = EngineHelper.DaemonEngine.GetImageCatalog();
                EngineLib.ITreeItem item = null;
                rootNode.FindItem(writableRomVM.ImagePath, EngineLib.FieldType.ftFileName, out item);
                string uniqueName;
                if (item == null)
                {
                    string imageToAddName = writableRomVM.ImageNameInIC;
                    imageToAddName = System.IO.Path.GetFileNameWithoutExtension(writableRomVM.ImagePath);
                    rootNode.GetUniqueName(imageToAddName, out uniqueName);
                    catalog.AddItem(ref item);
                }
                else
                {
                    uniqueName = item.Name;
                }

                EngineLib.IImageInfo iinfo;
                item.GetImageInfo(out iinfo);
                iinfo.Path = writableRomVM.ImagePath;
                iinfo.IsVirtualBurner = true;
                iinfo.Validate();
                item.Name = uniqueName;
            }
        }

        #endregion Wizards

        /// <summary>
        /// Builds seven catalog views in a fixed order, then passes the list to FillWizardCatalogs.
        /// </summary>
        private void CreateWizardCatalogs()
        {
            _wizardCatalogs = new List<WizardCatalogBase>
            {
                new MainCatalogView(),
                new DrivesCatalogView(),
                new PreferencesCatalogView(),
                new NewImageCatalogView(),
                new DiscBurnCatalogView(),
                new VirtualHDDCatalogView(),
                new USBCatalogView()
            };
            FillWizardCatalogs();
        }
    }
}
