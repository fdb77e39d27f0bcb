/*
 * Holds the mount emulation choices as bindable properties, and each setter announces its own
 * change. The list of physical drives is read from the engine's device manager on first access and
 * then kept. The DVD region and attach priority lists are built once in the constructor, with
 * their first entries preselected. The only rule this page adds for moving on concerns folder
 * mounting; everything else is left to the base rules.
 */
using System.Collections.Generic;
using System.Linq;
using DotNetCommon.ViewModel.Base;
using EngineLib;
using JalraLia.NET.Common.Localization;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The emulation page of the mount wizards: standard, SCSI or IDE drive; attaching to a physical drive (not for a
    /// standard drive); auto-insert; DVD region; attach priority; or mounting to a folder instead of a letter.
    /// </summary>
    public class AdvancedMountEmuTypeVM : DTWizardPageBaseVM
    {
        /// <summary>
        /// Standard starts checked, so attaching starts disabled.
        /// </summary>
        private bool _standardIsChecked = true;
        private bool _scsiIsChecked;
        private bool _isAttaching;
        private bool _isAutoInsert;
        private bool _mountToFolder;
        private string _mountFolderPath = "";
        private ViewModelItemIPhysicalDevice _currentPhysicalDevice;
        private List<ViewModelItemIPhysicalDevice> _physicalDevices;

        public AdvancedMountEmuTypeVM(DTWizardBase wizard, Localizable nextText)
            : base(wizard)
        {
            // The caller's Localizable replaces the page's own Next text, so the page shows
            // whatever text the wizard passes in.
            _nextButtonText = nextText;
            // Regions 0 through 8, since Range(0, 9) yields nine values, each shown as its number.
            // Region 0 is preselected.
            DvdRegions = Enumerable.Range(0, 9).Select(region => new ViewModelItem<int>(region.ToString(), region)).ToList();
            CurrentDvdRegion = DvdRegions[0];
            // Priorities 0, 1 and 2, with 0 preselected.
            AttachPriorities = Enumerable.Range(0, 3).Select(priority => new ViewModelItem<int>(priority.ToString(), priority)).ToList();
            CurrentAttachPriority = AttachPriorities[0];
        }

        public bool StandardIsChecked
        {
            get { return _standardIsChecked; }
            set
            {
                _standardIsChecked = value;
                OnPropertyChanged("StandardIsChecked");
                // AttachingEnabled is derived from this flag, so its change is announced here as
                // well. No other setter raises it.
                OnPropertyChanged("AttachingEnabled");
            }
        }

        /// <summary>SCSI when checked; IDE when neither this nor standard is.</summary>
        public bool SCSIIsChecked
        {
            get { return _scsiIsChecked; }
            set
            {
                _scsiIsChecked = value;
                OnPropertyChanged("SCSIIsChecked");
            }
        }

        /// <summary>
        /// For example, unchecking standard makes AttachingEnabled true.
        /// </summary>
        public bool AttachingEnabled => !StandardIsChecked;

        public bool IsAttaching
        {
            get { return _isAttaching; }
            set
            {
                _isAttaching = value;
                OnPropertyChanged("IsAttaching");
            }
        }

        public bool IsAutoInsert
        {
            get { return _isAutoInsert; }
            set
            {
                _isAutoInsert = value;
                OnPropertyChanged("IsAutoInsert");
            }
        }

        public bool MountToFolder
        {
            get { return _mountToFolder; }
            set
            {
                _mountToFolder = value;
                OnPropertyChanged("MountToFolder");
            }
        }

        public string MountFolderPath
        {
            get { return _mountFolderPath; }
            set
            {
                _mountFolderPath = value;
                OnPropertyChanged("MountFolderPath");
            }
        }

        /// <summary>The physical drives a SCSI/IDE drive can be attached to.</summary>
        public List<ViewModelItemIPhysicalDevice> PhysicalDevices
        {
            get
            {
                // The list is built on the first read and cached, so drives added later are not
                // seen by this page model.
                if (_physicalDevices == null)
                {
                    _physicalDevices = new List<ViewModelItemIPhysicalDevice>();
                    IPhysicalDeviceCollection devices = BaseApp.daemonEngine.GetDeviceManager().GetPhysicalDevices();
                    for (int i = 0; i < devices.GetCount(); i++)
                    {
                        // Each row pairs the name from EngineHelper with the engine's device
                        // object.
                        _physicalDevices.Add(new ViewModelItemIPhysicalDevice(EngineHelper.GetPhysicalDeviceName(devices.GetItem(i)), devices.GetItem(i)));
                    }
                }
                return _physicalDevices;
            }
        }

        public ViewModelItemIPhysicalDevice CurrentPhysicalDevice
        {
            get { return _currentPhysicalDevice; }
            set
            {
                _currentPhysicalDevice = value;
                OnPropertyChanged("CurrentPhysicalDevice");
            }
        }

        /// <summary>
        /// True only when both the selected row and its device exist.
        /// </summary>
        public bool CurrentPhysicalDeviceNotNull => CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null;

        /// <summary>
        /// Gives an empty string when no device is selected.
        /// </summary>
        public string CurrentPhysicalDeviceID => CurrentPhysicalDeviceNotNull ? CurrentPhysicalDevice.Value.GetDeviceId() : "";

        public List<ViewModelItem<int>> DvdRegions { get; private set; }

        /// <summary>
        /// These selections are plain properties and raise no change notice.
        /// </summary>
        public ViewModelItem<int> CurrentDvdRegion { get; set; }

        public List<ViewModelItem<int>> AttachPriorities { get; private set; }

        public ViewModelItem<int> CurrentAttachPriority { get; set; }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // Mounting to a folder with an empty or whitespace-only path blocks Next. Returning
            // here skips the base call, so in that case the error texts are not reset and the
            // linked page is not asked.
            if (MountToFolder && string.IsNullOrWhiteSpace(MountFolderPath))
            {
                return false;
            }
            // Otherwise the base resets the error texts when asked to and defers to the linked
            // page, if there is one.
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
    }
}
