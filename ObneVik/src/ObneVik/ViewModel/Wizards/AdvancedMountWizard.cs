/*
 * Mounts an image with chosen options: the source page (image and drive letter), then the emulation page; Next there
 * mounts the image through the devices panel with the options packed in a map, as the add-drive wizard does.
 */
using DotNetCommon.Utils;
using ElriNex;
using JalraLia.NET.Common.Localization;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.ViewModel.Wizards
{
    internal class AdvancedMountWizard : DTWizardBase
    {
        private AdvancedMountVM _sourcePage;
        private AdvancedMountEmuTypeVM _emulationTypePage;

        public AdvancedMountWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel, ProjectType type)
            : base(wizardModel, type)
        {
        }

        public override string FeatureGUID => "free";

        protected override void CreatePages()
        {
            base.CreatePages();
            _sourcePage = new AdvancedMountVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateAdvancedMountVhdPage(), _sourcePage));
            _emulationTypePage = new AdvancedMountEmuTypeVM(this, new Localizable(9288));
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateAdvancedMountEmuTypePage(), _emulationTypePage));
        }

        public void SetImagePath(string imagePath)
        {
            if (FirstPage != null)
            {
                _sourcePage.ImagePath = imagePath;
            }
        }

        /// <summary>The mount options as the devices panel reads them.</summary>
        public string MountParameters()
        {
            SerializableMap map = new SerializableMap();
            bool attaching = _emulationTypePage.IsAttaching && _emulationTypePage.AttachingEnabled;
            map.AddPair("Attaching", attaching ? "1" : "0");
            if (attaching && _emulationTypePage.CurrentPhysicalDeviceNotNull)
            {
                map.AddPair("AttachPhysDevice", _emulationTypePage.CurrentPhysicalDeviceID);
            }
            map.AddPair("AutoInsert", _emulationTypePage.IsAutoInsert ? "1" : "0");
            map.AddPair("CurrentDrive", _emulationTypePage.MountToFolder || _sourcePage.CurrentDrive == null ? "-" : _sourcePage.CurrentDrive.Value);
            map.AddPair("DvdRegion", _emulationTypePage.CurrentDvdRegion.Value.ToString());
            map.AddPair("AttachPriority", _emulationTypePage.CurrentAttachPriority.Value.ToString());
            map.AddPair("MountFolderPath", _emulationTypePage.MountToFolder ? _emulationTypePage.MountFolderPath : "");
            string parameters;
            map.SaveMap(out parameters);
            return parameters;
        }

        /// <summary>A hard-disk image always mounts as a standard drive.</summary>
        public TDeviceEmulationType EmulationType
        {
            get
            {
                return _emulationTypePage.StandardIsChecked || _sourcePage.IsVHD ? TDeviceEmulationType.etStandard
                    : _emulationTypePage.SCSIIsChecked ? TDeviceEmulationType.etSCSI : TDeviceEmulationType.etIDE;
            }
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair)
        {
            // Next on the emulation page (the last) shows it again with NextPressed: that is the mount. Next on the source
            // page shows the emulation page with NextPressed too, but from the other page.
            if (pageViewAndModelPair == oldPageViewAndModelPair && pageViewAndModelPair.Model == _emulationTypePage && BaseApp.NextPressed)
            {
                ObneVik.ViewModel.DevicesViewModel.Instance.AdvancedMount(_sourcePage.ImagePath, EmulationType, MountParameters(), null);
                return;
            }
            base.OnShowPage(pageViewAndModelPair, oldPageViewAndModelPair);
        }
    }
}
