/*
 * Creates a new virtual drive through a wizard with one visible page. CreatePages builds a hidden
 * source model, which supplies the drive letter, and a visible emulation-type page. When that page
 * is shown after Next was pressed, OnShowPage may first run a native driver check. It then packs
 * the chosen options into a serialized key/value map and passes the map, with the emulation type,
 * to the devices view model's AdvancedMount.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DotNetCommon.Utils;
using ElriNex;
using JalraLia.NET.Common;
using JalraLia.NET.Common.Localization;
using System.Xml.Serialization;
using DotNetCommon.ViewModel.Wizards;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using EngineLib;
using ObneVik.MainWindow;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards {
	internal class AddDriveWizard : DTWizardBase {

        public AdvancedMountVM _sourcePage;
        public AdvancedMountEmuTypeVM _emulationTypePage;       

		/// <summary>
		/// Returns the same translation id that CreatePages gives the emulation-type page.
		/// </summary>
		public override int PreProgressPageNextBtnTextTranslationId {
			get {
				return 9288;
			}
		}

        /// <summary>
        /// Native check used before non-standard emulation. When it returns false, OnShowPage stops
        /// and no drive is added.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DTCommonRes.dll", EntryPoint = "CheckSPTDInstallation")]
        private static extern bool CheckSPTDInstallation(IntPtr handle, EngineLib.IDaemonProEngine pDaemonEngine, bool force, ref bool reboot);
    
        /// <summary>
        /// Read afresh from the main window's DataContext on each access. The cast throws
        /// InvalidCastException if that DataContext is another type.
        /// </summary>
        private DevicesViewModel devicesViewModel 
        {
            get
            {
                MainWindow.DTLiteUltraMainWindowVM dataContext = (MainWindow.DTLiteUltraMainWindowVM)DTLiteUltraBaseApp.m_MainWnd.DataContext;
                return dataContext.DevicesHost;
            }
        }

        private string sMap = "";
        #region constructor, dispose

        public AddDriveWizard(MainWindow.DTLiteUltraWizardHost wizardModel)
            : base(wizardModel, ProjectType.DriveCreate) {
        }

        #endregion constructor, dispose

        #region Create BackGround Worker

        protected override void CreatePages() {
            base.CreatePages();
            _sourcePage = new AdvancedMountVM(this);
            // Not shown as a page: it holds the drive letter the new drive gets (the first free one).
            _sourcePage.SetInitialValues();
            _emulationTypePage = new AdvancedMountEmuTypeVM(this, new Localizable(9288));
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateAdvancedMountEmuTypePage(), _emulationTypePage));
        }

        /// <summary>
        /// Sets the shared NextPressed flag before moving on, so that OnShowPage treats the next
        /// page it shows as an Add.
        /// </summary>
        private void CloseWizard()
        {            
            //Continue             
            DotNetCommon.BaseAppCore.NextPressed = true;
            this.MoveNextCommand.Execute(null);
            
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null) {
            // The add path runs only for the emulation-type page with NextPressed set. Every other
            // page goes to the base handling.
            if (pageViewAndModelPair.Model == _emulationTypePage && DotNetCommon.BaseAppCore.NextPressed)
            {
                //was clicked Add button
                SenderGoogleAnalytics.SendMessageEvent("Wizards", "AddDrive", "Started");

                // Standard emulation skips the driver check entirely.
                if (!_emulationTypePage.StandardIsChecked)
                {
                    IntPtr handle = new System.Windows.Interop.WindowInteropHelper(DTLiteUltraBaseApp.m_MainWnd).Handle;
                    bool reboot = false;
                    if (!CheckSPTDInstallation(handle, EngineHelper.DaemonEngine, true, ref reboot))
                        return;
                }

                // The letter is taken afresh at each Add: the one found when the wizard was made may be in use by now.
                _sourcePage.FillDriveLetters();
                SerializableMap map = new SerializableMap();
                // Gives "1" only when attaching is both chosen and enabled. For example,
                // IsAttaching true with AttachingEnabled false gives "0".
                map.AddPair("Attaching", (_emulationTypePage.IsAttaching && _emulationTypePage.AttachingEnabled) ? "1" : "0");

                if (_emulationTypePage.IsAttaching && _emulationTypePage.AttachingEnabled && _emulationTypePage.CurrentPhysicalDeviceNotNull)
                {
                    map.AddPair("AttachPhysDevice", _emulationTypePage.CurrentPhysicalDeviceID);
                }
                map.AddPair("AutoInsert", _emulationTypePage.IsAutoInsert ? "1" : "0");
                // In folder mode CurrentDrive is "-" and MountFolderPath holds the folder.
                // Otherwise the letter is sent and the path is empty.
                map.AddPair("CurrentDrive", _emulationTypePage.MountToFolder ? "-" : _sourcePage.CurrentDrive.Value);
                map.AddPair("DvdRegion", _emulationTypePage.CurrentDvdRegion.Value.ToString());
                map.AddPair("AttachPriority", _emulationTypePage.CurrentAttachPriority.Value.ToString());
                map.AddPair("MountFolderPath", _emulationTypePage.MountToFolder ? _emulationTypePage.MountFolderPath : "");
                // The serialized map lands in the sMap field, which is passed on below.
                map.SaveMap(out sMap);


                // A VHD source forces Standard whatever is checked. For example, Standard
                // unchecked, not VHD and SCSI checked gives SCSI, while neither Standard nor SCSI
                // checked gives IDE.
                TDeviceEmulationType DevType = (_emulationTypePage.StandardIsChecked || _sourcePage.IsVHD) ? TDeviceEmulationType.DeviceEmulationType_Standard : _emulationTypePage.SCSIIsChecked ? TDeviceEmulationType.DeviceEmulationType_SCSI : TDeviceEmulationType.DeviceEmulationType_IDE;
                devicesViewModel.AdvancedMount("", DevType, sMap, null);
            }
            else
                base.OnShowPage(pageViewAndModelPair);

        }

        public override string FeatureGUID
        {
            get
            {
                return "free";
            }
        }

        public override bool IsVisibleLearnMoreBtn
        {
            get
            {
                // The Learn More button shows only while the same "free" feature that FeatureGUID
                // names is not activated.
                return !DotNetCommon.BaseAppCore.IsFeatureActivated("free");
            }
        }

        #endregion Create BackGround Worker
    }

}
