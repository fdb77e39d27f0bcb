/*
 * Makes a backup task: the task page (name; this PC or a network device as the target), the source page (a folder
 * with the sub-folders left out, or the device's categories), then the progress page. Next into the progress page
 * creates the task: through the bus service's backup manager for a local task (an edited one gets its own parameters
 * with what the pages changed), or by finishing the task the network device prepared, whose answer a new task's
 * source page hears (an edit ends once its finish is asked). The page that chooses a local task's destination is not
 * in the repository, so a local task is created without one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DotNetCommon.App;
using DotNetCommon.Structs;
using ElriNex;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.ViewModel.Wizards
{
    internal class BackupWizard : DTWizardBase
    {
        private BackupTypeVM _typePage;
        private BackupSourceVM _sourcePage;
        private ProgressPageVM _progressPageVM;

        public BackupWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel, ProjectType type)
            : base(wizardModel, type)
        {
        }

        public override string FeatureGUID => WizardType == ProjectType.pjtNetworkJobBiz ? "catch" : null;

        protected override void CreatePages()
        {
            base.CreatePages();
            _typePage = new BackupTypeVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateBackupTypePage(), _typePage));
            _sourcePage = new BackupSourceVM(this);
            _sourcePage.BackupTypeVM = _typePage;
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateBackupSourcePage(), _sourcePage));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        /// <summary>A network backup for this device.</summary>
        public void SetNetworkDevice(NetworkDevice device)
        {
            if (FirstPage != null)
            {
                _typePage.SetNetworkDevice(device);
            }
        }

        /// <summary>Edits a local task.</summary>
        public void SetBackupItem(BackupItem item)
        {
            if (FirstPage != null)
            {
                _typePage.EditableBackupItem = item;
                _sourcePage.EditableBackupItem = item;
                _typePage.TaskName = item.Name;
                _sourcePage.SourcePath = item.SourceName;
                _sourcePage.SetExceptionFoldersInbase64(item.TaskParameters.bsSourceExceptions);
            }
        }

        /// <summary>Edits a network task; false when its device is not in the list.</summary>
        public bool SetNetworkBackupItem(NetworkBackupItem item)
        {
            if (FirstPage == null)
            {
                return false;
            }
            _typePage.EditableBackupItem = item;
            _sourcePage.EditableBackupItem = item;
            _typePage.SetNetworkDevice(new NetworkDevice { Id = item.BaseInfo.bsSourceDevId });
            return _typePage.SelectedNetworkDevice?.Device.Id == item.BaseInfo.bsSourceDevId;
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The progress page shows first: the answer to a network task's finish closes the wizard.
            base.OnShowPage(pageViewAndModelPair);
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                try
                {
                    if (_typePage.IsNetworkDeviceTarget)
                    {
                        BaseDSServiceApp.networkDeviceManager.FinishBackupTaskCreation(_typePage.SelectedNetworkDevice.Device.Id);
                        // Only a new task's source page hears the answer; an edit ends once its finish is asked.
                        if (_sourcePage.EditableBackupItem != null)
                            _sourcePage.CloseWizard();
                    }
                    else
                    {
                        TSetBackupTaskParameters task = new TSetBackupTaskParameters();
                        task.startDate = DateTime.Now;
                        BackupItem edited = _sourcePage.EditableBackupItem as BackupItem;
                        if (edited != null)
                        {
                            // An edited task starts from its own parameters: schedule, options and destination stay.
                            TBackupTaskParameters own = edited.TaskParameters;
                            task.bsDestination = own.bsDestination;
                            task.bsDestinationParam = own.bsDestinationParam;
                            task.bsMailAgentGuid = own.bsMailAgentGuid;
                            task.bsMailRecipient = own.bsMailRecipient;
                            task.startDate = own.startDate;
                            task.startEventType = own.startEventType;
                            task.eventType = own.eventType;
                            task.periodMinutes = own.periodMinutes;
                            task.bDeleteFilesOnSync = own.bDeleteFilesOnSync;
                            task.bAlwaysExecute = own.bAlwaysExecute;
                            task.bOverrideFilesOnSync = own.bOverrideFilesOnSync;
                            task.bSendMailOnStart = own.bSendMailOnStart;
                            task.bSendMailOnFinish = own.bSendMailOnFinish;
                            task.bSendMailOnFail = own.bSendMailOnFail;
                        }
                        task.bsName = _typePage.TaskName;
                        task.bsSource = _sourcePage.SourcePath;
                        task.bsSourceExceptions = _sourcePage.GetExceptionFoldersInbase64();
                        task.bStartTask = 1;
                        if (edited != null)
                            BaseApp.dsBusService.BackupManager.SetTaskParameters(edited.GUID, task, _progressPageVM);
                        else
                            BaseApp.dsBusService.BackupManager.CreateTask(task, (uint)Process.GetCurrentProcess().Id, _progressPageVM);
                    }
                }
                catch (COMException)
                {
                    BaseDSServiceApp.OnServiceStopped();
                }
            }
        }
    }
}
