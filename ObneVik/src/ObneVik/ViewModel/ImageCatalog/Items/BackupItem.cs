/*
 * Wraps one local backup task for the backup list. It copies the task's name, id, paths, schedule,
 * status and progress into the base item's properties and keeps the original parameters in
 * TaskParameters.
 */
using ElriNex;
using ObneVik.ViewModel.ImageCatalog.Base;
using ObneVik.ViewModel.ImageCatalog.Items.Base;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>A backup task of this PC, as the bus service's backup manager reports it.</summary>
    public class BackupItem : BaseBackupItem
    {
        public BackupItem(TBackupTaskParameters task)
        {
            // Values are copied once, so a changed task shows only after the list rebuilds its
            // items.
            itemType = ItemType.Backup;
            TaskParameters = task;
            Name = task.bsName;
            GUID = task.bsGuid;
            SourceName = task.bsSource;
            DestinationPath = task.bsDestination;
            StartDateTime = task.startDate;
            Frequency = task.periodMinutes;
            TaskCurrentStatus = task.status;
            LastTaskStatus = task.lastStatus;
            BackupProgress = task.backupProgress;
            LastTryBackupTime = task.lastTryTimeBackup;
        }

        public TBackupTaskParameters TaskParameters { get; }

        protected override string GetErrorIfOtherLastStatus()
        {
            return "";
        }
    }
}
