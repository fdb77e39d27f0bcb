/*
 * Presents one network backup task as a catalog item. The constructor hooks language and theme
 * events, then hands the task record to UpdateParameters, which can be called again later with a
 * newer record. UpdateParameters copies the ids and status, unpacks the serialized source and
 * destination maps, and derives the schedule and start-date text. UpdateFrequency turns the
 * weekday mask, daily time and interval into Frequency in minutes and DisplayFrequency, and leaves
 * interval text to GetDisplayFrequency. Header and the last-status error text each parse the
 * connection-device map on every read to get the device name.
 */
using System;
using System.Text;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Localization;
using System.Windows.Media;
using FileTransfer;
using ObneVik.Utils;
using ObneVik.ViewModel.ImageCatalog.Items.Base;
using DotNetCommon.Utils.FileTransfer;
using ElriNex;
using System.Windows;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    public class NetworkBackupItem : BaseBackupItem
    {
        public string SourceDevId { get; set; }
        public string DestDevId { get; set; }
        public string TaskId { get; set; }

        public TBackupTaskInfo BackupTaskParameters { get; set; }

        public TBackupTaskBaseInfo BaseInfo;

        /// <summary>
        /// Maps the task's device type to a themed icon resource, and any unlisted type falls back
        /// to the Android icon. The result is null if the resource is missing. The icon is looked
        /// up on each read, so raising BigIcon after a theme change picks up the new resource.
        /// </summary>
        public ImageSource BigIcon
        {
            get
            {
                switch ((NetDeviceType)BackupTaskParameters.devType)
                {
                    case NetDeviceType.ANDROID:
                        return Application.Current.TryFindResource("IcoAndroidDevice") as ImageSource;
                    case NetDeviceType.IOS:
                        return Application.Current.TryFindResource("IcoIOSDevice") as ImageSource;
                    case NetDeviceType.MAC:
                        return Application.Current.TryFindResource("IcoMACDevice") as ImageSource;
                    case NetDeviceType.PC:
                        return Application.Current.TryFindResource("IcoPCDevice") as ImageSource;
                    default:
                        return Application.Current.TryFindResource("IcoAndroidDevice") as ImageSource;
                }
            }
        }

        private string _displayFrequency;

        public string DisplayFrequency
        {
            get { return _displayFrequency; }
            set
            {
                if (object.Equals(_displayFrequency, value)) return;
                _displayFrequency = value;
                OnPropertyChanged("DisplayFrequency");
            }
        }

        /// <summary>
        /// Parses the connection-device map on each read to take its "name" entry, then fills the
        /// task Name and that device name into the localized group-header format.
        /// </summary>
        public override string Header
        {
            get
            {
                var map = new SerializableMap();
                map.LoadMap(this.BackupTaskParameters.bsConnDeviceInfo);
                string devName;
                map.GetValue("name", out devName);
                return string.Format(DTLocalization.GetString("SETTINGS_BACKUP_PAGE_GROUPBACKUP_NETWORK"), Name, devName);
            }
        }

        /// <summary>
        /// Uses the same device-name lookup as Header and passes the name, with the stored
        /// last-status error code, to the shared error-text helper.
        /// </summary>
        protected override string GetErrorIfOtherLastStatus()
        {
            var connMap = new SerializableMap();
            connMap.LoadMap(this.BackupTaskParameters.bsConnDeviceInfo);
            string devName;
            connMap.GetValue("name", out devName);
            return FileTransferHelper.GetErrorText((FileTransfer.DTError)BackupTaskParameters.lastStatusErr, devName, false);
        }

        public NetworkBackupItem(TBackupTaskInfo task)
        {
            // The handler reads the current task parameters, so a language change recomputes the
            // schedule text from the latest values. The handler is
            // never removed, so the manager keeps this item reachable.
            TranslationManager.Instance.LanguageChanged += (s, a) => { UpdateFrequency(BackupTaskParameters.days, BackupTaskParameters.dailyAt, BackupTaskParameters.every); OnPropertyChanged("Header"); };
            // Raising BigIcon makes bindings re-read the icon after a theme switch.
            ThemeManager.Instance.OnThemeChanged += () => OnPropertyChanged("BigIcon");
            UpdateParameters(task);
        }

        public void UpdateParameters(TBackupTaskInfo task)
        {
            BackupTaskParameters = task;
            SourceDevId = task.baseInfo.bsSourceDevId;
            DestDevId = task.baseInfo.bsDestDevId;
            TaskId = task.baseInfo.bsId;
            BaseInfo = task.baseInfo;
            Name = task.bsName;
            // GUID joins the destination device id and the task id with an underscore, e.g.
            // "D1_T7".
            GUID = task.baseInfo.bsDestDevId + "_" + task.baseInfo.bsId;
            // Source text and list are reset first, so a repeated call rebuilds them rather than
            // appending to them.
            SourceName = "";
            SourceList.Clear();

            var mapSource = new SerializableMap();
            mapSource.LoadMap(task.bsSource);
            //get source name
            string countStr;
            // Entries are stored under the keys "0" to count-1. A count that cannot be parsed is
            // swallowed and leaves count at 0, so no sources are listed.
            mapSource.GetValue("count", out countStr);
            int count = 0;
            try
            {
                count = Convert.ToInt32(countStr);
            }
            catch (Exception)
            {
            }

            for (var i = 0; i < count; i++)
            {
                string str;
                mapSource.GetValue(i.ToString(), out str);

                // An empty entry is skipped. The separator depends on the entries already added.
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }

                var map = new SerializableMap();
                map.LoadMap(str);
                string name;
                map.GetValue("name", out name);
                string path;
                map.GetValue("path", out path);
                SourceList.Add(path);

                // The count is checked after the add, so the separator goes before every kept name
                // but the first: names A, empty, B give "A; B".
                if (SourceList.Count > 1)
                {
                    SourceName += "; ";
                }
                SourceName += name;
            }

            string destName;
            string destPath;
            var mapDestination = new SerializableMap();
            mapDestination.LoadMap(task.bsDestination);
            mapDestination.GetValue("name", out destName);
            mapDestination.GetValue("path", out destPath);
            DestinationPath = destPath;

            LastTryBackupTime = task.lastTryTimeBackup;
            UpdateFrequency(task.days, task.dailyAt, task.every);
            UpdateStartDateTime(task);

            TaskCurrentStatus = task.currStatus;
            LastTaskStatus = task.lastStatus;

            BackupProgress = task.currPercentage;
        }



        /// <summary>
        /// Shows the computed start date only when it lies in the future. Otherwise the localized
        /// "no" text is shown, and it is also shown when the task has never succeeded and is
        /// flagged to start after saving.
        /// </summary>
        private void UpdateStartDateTime(TBackupTaskInfo task)
        {
            StartDateTime = FileTransferUtils.GetBackupTaskStartDate(task);

            if (task.lastSuccTimeBackup == 0 && task.isStartAfterSave == 1)
            {
                DisplayStartDateTime = DTLocalization.GetString("COMMON_NO");

                return;
            }

            if (StartDateTime > DateTime.Now)
            {
                DisplayStartDateTime = StartDateTime.ToString();
                return;
            }
            DisplayStartDateTime = DTLocalization.GetString("COMMON_NO");
        }

        private void UpdateFrequency(int days, int dailyAt, ulong every)
        {
            // With nothing scheduled, the text and Frequency are cleared, and no later block fires
            // because each one needs a positive value.
            if (days <= 0 && dailyAt <= 0 && every == 0)
            {
                DisplayFrequency = "";
                Frequency = 0;
            }

            // This is the local-minus-UTC offset in milliseconds, added to the UTC time of day. At
            // UTC+8, dailyAt 3,600,000 (01:00) becomes 32,400,000 and shows as 09:00. A sum past
            // one day rolls over, so 20:00 UTC shows as 04:00.
            var utcOffset = (int)DateTime.Now.Subtract(DateTime.UtcNow).TotalMilliseconds;
            var utcDailyAt = dailyAt;
            dailyAt += utcOffset;

            if (days > 0)
            {
                DisplayFrequency = "";

                // Day names come from a comma-separated localized list, and any count other than
                // seven falls back to the built-in abbreviations.
                var lstDayOfWeek = DTLocalization.GetString("BACKUP_DAYOFWEEK").Split(',');
                if (lstDayOfWeek.Length != 7)
                {
                    lstDayOfWeek = new[] {"Mo", "Tu", "We", "Th", "Fr", "Sa", "Su"};
                }

                for (var i = 0; i < 7; i++)
                {
                    // Bit i of days selects weekday i, with bit 0 as Monday: days = 5 lists "Mo We
                    // " before the time.
                    if (((days >> i)&1) == 1)
                    {
                        DisplayFrequency += lstDayOfWeek[i] + " ";
                    }
                }
                var time = DateTime.Today.AddMilliseconds(dailyAt);
                DisplayFrequency += string.Format(DTLocalization.GetString("SETTINGS_BACKUP_PAGE_DAILY_AT_A_TIME"), time.ToString("HH:mm"));

                Frequency = 24*60;
            }

            // This test uses the unshifted UTC value, so the local offset does not decide whether
            // a daily time is set.
            if (utcDailyAt > 0 && days == 0)
            {
                var time = DateTime.Today.AddMilliseconds(dailyAt);
                DisplayFrequency = string.Format(DTLocalization.GetString("SETTINGS_BACKUP_PAGE_DAILY_AT_A_TIME_ALLDAY"), time.ToString("HH:mm"));
                Frequency = 24*60;
            }

            // This block is checked last, so an interval overrides any weekday or daily text. The
            // value every is in milliseconds and becomes whole minutes, e.g. 5,400,000 ms gives
            // 90.
            if (every > 0)
            {
                //以时间为单位
                Frequency = (long) every/1000/60;
                DisplayFrequency = GetDisplayFrequency();
            }
        }

        /// <summary>
        /// Formats Frequency in minutes: under 60 it shows minutes, and under a day it shows hours
        /// plus leftover minutes (90 gives 1 hour 30 minutes). Otherwise it shows days plus
        /// leftover whole hours and drops the minutes (1,530 gives 1 day 1 hour).
        /// </summary>
        private string GetDisplayFrequency()
        {
            if (Frequency >= 60)
            {
                string displayText;

                var days = Frequency/(24*60);
                if (days > 0)
                {
                    //天才需要显示Days和小时
                    var hour = (Frequency%(24*60))/60;
                    displayText = string.Format(DTLocalization.GetString("MESSAGE_TIME_EVERY_1DAYS"), days);

                    if (hour > 0)
                    {
                        displayText += " " + string.Format(DTLocalization.GetString("MESSAGE_TIME_EVERY_1HOURS"), hour);
                    }

                    return displayText;
                }
                
                //小时显示小时和分钟
                var hours = Frequency/60;
                displayText = string.Format(DTLocalization.GetString("MESSAGE_TIME_EVERY_XHOURS"), hours);

                var minutes = Frequency%60;
                if (minutes>0)
                {
                    displayText += " " + string.Format(DTLocalization.GetString("MESSAGE_TIME_EVERY_1MINUTES"), minutes);
                }
                return displayText;
            }
            return string.Format(DTLocalization.GetString("MESSAGE_TIME_EVERY_MINUTES"), Frequency);
        }
    }
}
