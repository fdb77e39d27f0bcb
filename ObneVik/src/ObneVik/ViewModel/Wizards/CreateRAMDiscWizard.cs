/*
 * Runs a two-page RAM-disk wizard, a settings page followed by a progress page. When the progress
 * page is reached by moving forward, it saves the chosen file system and label, packs the mount
 * options into a serialized string and mounts the RAM disk from a background thread. If the disk
 * should sync with an image that does not exist yet, a task first creates that VHD behind a wait
 * dialog, and the mount thread waits for it. TryCreateRamSilent fills the settings page in code
 * and drives the same path without clicks, returning a status code.
 */
using System;
using System.Text;
using ObneVik.ViewModel.Wizards.Base;
using ElriNex;
using ObneVik.Utils;
using System.Threading;
using System.Threading.Tasks;
using ObneVik.ViewModel.Wizards.Pages;
using System.Windows;
using ObneVik.View;
using ObneVik.View.SecondaryWindows;
using ObneVik.Utils.FakeInterfaceRealizations;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace ObneVik.ViewModel.Wizards
{
    internal class CreateRAMDiscWizard : DTWizardBase
    {
        CreateRAMDiscVM ramPage;
        Pages.ProgressPageVM _progressPageVM;

        public CreateRAMDiscWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.CreateRAMDisc) { }

        protected override void CreatePages()
        {
            base.CreatePages();
            ramPage = new CreateRAMDiscVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateRAMDiscPage(), ramPage));
            _progressPageVM = new Pages.ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(ObneVik.ViewModel.Wizards.Base.WizardPageViewAndModel pageViewAndModelPair)
        {
            // Only a forward move onto the progress page starts the mount; reaching it any other
            // way just shows the page.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                string sAdvancedParams;
                Settings.SetValue("GuiNamespace", "RAMFS",  (int)this.ramPage.FileSystem);
                Settings.SetString("GuiNamespace", "RAMLabel", this.ramPage.DriveLabel);

                // An existing sync image already carries its own file system, so the disk is
                // mounted raw and no label is passed to it.
                var FSType = ramPage.IsSyncVHD && ramPage.SyncVHDExists ? BaseApp.HDDFS.TYPE_RAW : ramPage.FileSystem;
                // Size is handed on in megabytes, so 2 GB becomes 2048 here.
                int iSize = (int)(this.ramPage.SizeMeasurement == BaseApp.SizeMeasurement.GB ? ramPage.Size * 1024 : ramPage.Size);

                // The map is cleared first so that pairs left from an earlier run do not end up in
                // the new parameters.
                var map = new SerializableMap();
                if (FSType != BaseApp.HDDFS.TYPE_RAW)
                    map.AddPair("Label", ramPage.DriveLabel);

                if (ramPage.IsSyncVHD)
                {
                    map.AddPair("SyncVHD", ramPage.ImagePath);
                    // Sends 1 when the image exists, so its content is loaded, and 0 when a new
                    // image is being created.
                    map.AddPair("LoadVHD", Convert.ToInt32(ramPage.SyncVHDExists).ToString());
                    map.AddPair("SyncRealTime", "1");
                }
                map.SaveMap(out sAdvancedParams);

                Task createVHDTask = null;

                // Creating the image runs on a pool task so the UI thread stays free to show the
                // wait dialog.
                if (ramPage.IsSyncVHD && !ramPage.SyncVHDExists) 
                {
                    createVHDTask = Task.Factory.StartNew(() =>
                    {
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            BaseApp.TraceWrite("Showing wait dialog");
                            WaitDialog.ShowDialogStatic(Localization.GetString(8600) + "...");
                        });


                        var nonGuiIMediaProcessLogHandler = new NonGuiIMediaProcessLogHandler();
                        ManualResetEvent manualResetTimer = new ManualResetEvent(false);
                        // CreateVHD reports completion through this handler, and the event
                        // releases WaitOne below, so the dialog closes only after creation
                        // finishes.
                        nonGuiIMediaProcessLogHandler.OnActionFinished += (result) => manualResetTimer.Set();

                        // Converts the size from megabytes to bytes; 512 MB gives 536870912.
                        ThreadHelper.ExecuteInMainDispatcher(() => BaseApp.daemonEngine.GetMediaManager().CreateVHD(ramPage.ImagePath, iSize * 1048576L, 0, 0, 0, nonGuiIMediaProcessLogHandler, 1));
                        manualResetTimer.WaitOne();
                        ThreadHelper.ExecuteInMainDispatcher(() => WaitDialog.TryCloseWaitDialog());
                    });
                }

                // A separate thread waits for the image task so the mount never starts before the
                // image exists, while the mount call itself is sent back to the UI thread.
                Thread mountThread = new Thread(new ThreadStart(delegate
                {
                    if (createVHDTask != null)
                    {
                        Task.WaitAll(createVHDTask);
                    }

                    ThreadHelper.ExecuteInMainDispatcher(() => BaseApp.dsBusService.DeviceManager.MountRAM(iSize, (EHDDFSType)FSType, sAdvancedParams, _progressPageVM));
                }));
                mountThread.Start();
            }
            base.OnShowPage(pageViewAndModelPair);
        }

        /// <summary>
        /// Silently tries to create drive
        /// </summary>
        /// <returns>0 - success, 1 - no success, 2 - success silently, but finishing operation is running</returns>
        public int TryCreateRamSilent(string imagePath)
        {
            //fill the wizard
            if (ramPage == null)
            {
                // Pages are created here when the wizard has not been shown yet, so ramPage can be
                // filled without a visible wizard.
                CreatePages();
            }
            
            int success = 0;
            this.ramPage.IsSyncVHD = true;
            this.ramPage.ImagePath = imagePath;

            //check if everything is ok to create a drive silently
            if (!this.ramPage.Wizard.IsWizardUnlocked || !this.ramPage.CanMoveToNextPage(true, true) || this.ramPage.PlannedSpace > this.ramPage.ReccommendedRAM) 
            {
                // On any failed check the settings page is shown instead, so the user can correct
                // the input, and 1 is returned.
                this.CurrentPage = this.pages.FindFirstByModel(this.ramPage);
                this.OnShowPage(this.CurrentPage);
                return 1;
            }
            //mount the disc

            BaseApp.NextPressed = true;

            // When the progress page is already current, the earlier operation decides what
            // happens next.
            if (this.CurrentPage.Model == _progressPageVM)
            {
                if (_progressPageVM.IsOperationFinished)
                {
                    // A finished operation is moved past, then the progress page is selected again
                    // to start the new mount.
                    MoveNextCommand.Execute(null);
                    this.CurrentPage = this.pages.FindFirstByModel(_progressPageVM);
                }
                else
                {
                    // An operation that is still running is not interrupted; the user is warned
                    // and 2 is returned.
                    DTMessageBox.Show(Localization.GetString(8844), Localization.GetString(5015), MessageBoxButton.OK, MessageBoxImage.Hand);
                    success = 2;
                }

            }
            else
            {
                CurrentPage = this.pages.FindFirstByModel(_progressPageVM);
            }

            // Clears the flags so that later page changes are not treated as a forward move.
            this.IsCurrentWizardActive = false;
            BaseApp.NextPressed = false;
            
            return success;
        }

        public override string FeatureGUID
        {
            get
            {
                return "virtual-hdd";
            }
        }
    }
}
