/*
 * Drives the writable virtual disc wizard. After the base pages, it adds a page for the image
 * settings and then a progress page. When the progress page is reached by pressing Next,
 * OnShowPage reads the settings page and, unless custom folders are on, stores the image's folder.
 * It then maps the chosen CD or DVD type to the engine's disc type, fills the progress page's
 * details and asks the bus service's device manager to create the writable drive. The progress
 * page is handed over as the handler of that operation.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ElriNex;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using EngineLib;

#endregion

namespace ObneVik.ViewModel.Wizards
{
    internal class WritebleROMWizard : DTWizardBase
    {
        #region Private fields

        /// <summary>
        /// Settings page model, set in CreatePages and read by OnShowPage for the image path and
        /// the target disc type.
        /// </summary>
        private WritableROMVM _writableRomVM;
        /// <summary>
        /// Serves both as the progress page's model and as the result handler handed to the device
        /// manager in OnShowPage.
        /// </summary>
        private ProgressPageVM _progressPageVM;

        #endregion

        #region Ctor

        public WritebleROMWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.WritableROM)
        {
            // The program's host adds the new image to the catalog (DTLiteUltraWizardHost subscribes the same event), so the
            // wizard's own handler is not subscribed as well: the image is added once.
        }

        /// <summary>The page the host reads when it adds the image to the catalog.</summary>
        internal WritableROMVM WritableRomVM => _writableRomVM;

        #endregion
        protected override void CreatePages()
        {
            // The base pages come first, so the settings page and then the progress page are
            // appended after them.
            base.CreatePages();
            _writableRomVM = new WritableROMVM(this);
            // Only the model is created now; the view comes from the factory lambda.
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateWritableROMPage(), _writableRomVM));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // A reference comparison picks out the progress page, and the NextPressed check keeps
            // any other way of showing it from starting the device creation.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                if (!Settings.IsCustomFoldersChecked)
                    Settings.SetString(@"Config\CustomFolders", "VirtualBurner", _writableRomVM.ImagePath.Remove(_writableRomVM.ImagePath.LastIndexOf(@"\") + 1));

                // enCDR is also the starting value, so a disc type that is neither CD nor DVD is
                // created as CD-R.
                EWritebleDiscType discType = EWritebleDiscType.enCDR;
                switch (_writableRomVM.ImageTargetDiscType)
                {
                    case BaseApp.WritableDiscType.CD:
                        discType = EWritebleDiscType.enCDR;
                        break;
                    case BaseApp.WritableDiscType.DVD:
                        discType = EWritebleDiscType.enDVDR;
                        break;
                }
                // Runs before the device call, which is handed the same progress page model.
                SetProgressDetailsDictionary();
                // Passes an empty password, flags 0 and empty parameters; the progress page model
                // receives the operation's progress and result.
                BaseApp.dsBusService.DeviceManager.CreateWritebleODDDevice(_writableRomVM.ImagePath, "", 0, _progressPageVM, discType, "");

                // Set once the device manager call has returned.
                _writableRomVM.CurrentPlannedOperationFinished = true;
            }
            // The base handling runs for every page, including the progress page after the work
            // above.
            base.OnShowPage(pageViewAndModelPair);
        }

        private void EventAggregator_WritableRomSucceded(DTWizardBase wizard, bool bCancelled, int result)
        {
            if (wizard == this && !bCancelled && Convert.ToBoolean(_writableRomVM.ShouldAddImageToIC) && result == 0)
            {
                ITreeItems itreeItems;
                // A catalog folder's item is also its list of items.
                if (_writableRomVM.FolderItemInIc.treeItem is ITreeItems)
                    itreeItems = (ITreeItems)_writableRomVM.FolderItemInIc.treeItem;
                else
                    BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out itreeItems);
                IImageCatalog ic = BaseApp.daemonEngine.GetImageCatalog();

                ITreeItem treeItem = null;
                string UniqueName = _writableRomVM.ImageNameInIC;
                if (string.IsNullOrEmpty(UniqueName))
                    UniqueName = Path.GetFileNameWithoutExtension(_writableRomVM.ImagePath);
                itreeItems.GetUniqueName(UniqueName, out UniqueName);
                ic.AddItem(itreeItems, ref treeItem);
                IImageInfo ImageInfo;
                treeItem.GetImageInfo(out ImageInfo);
                ImageInfo.Path = _writableRomVM.ImagePath;
                ImageInfo.IsVirtualBurner = true;
                ImageInfo.Validate();
                treeItem.Name = UniqueName;
            }
        }

        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Keys are localized labels and values are the disc type's enum name and the image
            // path. The page's whole dictionary is replaced rather than merged.
            dictionary.Add(Localization.GetString(5140), _writableRomVM.ImageTargetDiscType.ToString());
            dictionary.Add(Localization.GetString(4635), _writableRomVM.ImagePath);
            _progressPageVM.OperationDescriptionDictionary = dictionary;
        }

        /// <summary>
        /// The feature id this wizard belongs to; the Learn more check below tests the same id.
        /// </summary>
        public override string FeatureGUID => "writable-virtual-device";

        /// <summary>
        /// The Learn more button shows only while the writable virtual device feature is not
        /// activated.
        /// </summary>
        public override bool IsVisibleLearnMoreBtn => !BaseApp.IsFeatureActivated("writable-virtual-device");
    }
}
