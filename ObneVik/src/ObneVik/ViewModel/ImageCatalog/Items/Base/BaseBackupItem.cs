/*
 * Backs a backup task entry in the image catalog with bindable state. Each setter skips unchanged
 * values and raises notifications for itself and for the derived text properties that depend on
 * it. CurrentStatusText maps the running state to localized text or a percentage. LastStatusText
 * and LastStatusHint turn the last result into font-tagged colored text, stamped with the last
 * attempt time. Colors come from brush resources of the main window, and subclasses supply the
 * ebcOtherStatus hint through GetErrorIfOtherLastStatus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using ElriNex;
using ObneVik.ViewModel.ImageCatalog.Base;

namespace ObneVik.ViewModel.ImageCatalog.Items.Base
{
	public abstract class BaseBackupItem : ItemModel
	{
		private EBackupTaskStatus _taskCurrentStatus;
		private string _guid;
		private DateTime _startDateTime;
		private string _displayStartDateTime;
		private List<string> _sourceList = new List<string>();
		private EBackupTaskChangingEvent _lastTaskStatus;
		private int _backupProgress;
		private string _sourceName;
		private string _destinationPath;
		private long _frequency;
		private ulong _lastTryBackupTime;

		/// <summary>
		/// Subscribes to the translation manager's language event, so switching language refreshes
		/// both status texts even though no stored value changed.
		/// </summary>
		public BaseBackupItem()
		{
			TranslationManager.Instance.LanguageChanged += (s, a) =>
															{
																OnPropertyChanged("LastStatusText");
																OnPropertyChanged("CurrentStatusText");
															};
		}

		public override ImageSource Icon
		{
			get { return null; }
		}

		public string GUID
		{
			get { return _guid; }

			set
			{
				if (_guid == value)
					return;
				_guid = value;

				OnPropertyChanged("GUID");
			}
		}

		public DateTime StartDateTime
		{
			get { return _startDateTime; }
			set
			{
				if (_startDateTime == value)
					return;
				_startDateTime = value;

				OnPropertyChanged("StartDateTime");
				OnPropertyChanged("DisplayStartDateTime");
				OnPropertyChanged("DisplayFrequency");
			}
		}

		public long Frequency
		{
			get { return _frequency; }
			set
			{
				if (_frequency == value)
					return;

				_frequency = value;
				OnPropertyChanged("Frequency");
				OnPropertyChanged("DisplayFrequency");
				OnPropertyChanged("DisplayStartDateTime");
			}
		}

		public string DisplayFrequency => "";

		protected abstract string GetErrorIfOtherLastStatus();

		public int BackupProgress
		{
			get { return _backupProgress; }
			set
			{
				if (_backupProgress == value)
					return;
				_backupProgress = value;
				OnPropertyChanged("BackupProgress");
				OnPropertyChanged("CurrentStatusText");
			}
		}

		public ulong LastTryBackupTime
		{
			get { return _lastTryBackupTime; }
			set
			{
				if (_lastTryBackupTime == value)
					return;
				_lastTryBackupTime = value;
				OnPropertyChanged("LastTryBackupTime");
				// LastStatusText embeds this time as its date stamp, so it must be re-read too.
				OnPropertyChanged("LastStatusText");
			}
		}

		public string DisplayStartDateTime
		{
			get { return _displayStartDateTime; }
			set
			{
				if (Equals(_displayStartDateTime, value))
					return;
				_displayStartDateTime = value;
				OnPropertyChanged("DisplayStartDateTime");
			}
		}

		public EBackupTaskStatus TaskCurrentStatus
		{
			get
			{
				return _taskCurrentStatus;
			}
			set
			{
				if (_taskCurrentStatus == value)
					return;
					_taskCurrentStatus = value;
				OnPropertyChanged("TaskCurrentStatus");
				OnPropertyChanged("CurrentStatusText");
			}
		}

		public EBackupTaskChangingEvent LastTaskStatus
		{
			get
			{
				return _lastTaskStatus;
			}
			set
			{
				// A repeated ebcOtherStatus still falls through and re-raises the notifications,
				// so bindings re-read the text and the hint that GetErrorIfOtherLastStatus
				// supplies; any other repeated value is ignored.
				if (_lastTaskStatus == value && _lastTaskStatus != EBackupTaskChangingEvent.ebcOtherStatus)
					return;
				_lastTaskStatus = value;
				OnPropertyChanged("LastTaskStatus");
				OnPropertyChanged("LastStatusText");
				OnPropertyChanged("LastStatusHint");
			}
		}

		public string CurrentStatusText
		{
			get
			{
				switch (TaskCurrentStatus)
				{
					case EBackupTaskStatus.ebtsStopped:
						return DTLocalization.GetString(5250);

					case EBackupTaskStatus.ebtsWaiting:
						return DTLocalization.GetString(6152);

					case EBackupTaskStatus.ebtsIdle:
						return DTLocalization.GetString(6153);

					case EBackupTaskStatus.ebtsWaitingForRemote:
						return DTLocalization.GetString(6562);

					case EBackupTaskStatus.ebtsProcessing:
						// Shows the raw progress value, e.g. 42 becomes "42%".
						return _backupProgress + "%";

					default:
						return DTLocalization.GetString(4140);
				}
			}
		}

		public string LastStatusText
		{
			get
			{
				string errorColor = "#00000000";

				// Resolved up front because both the ebcSuccessWithWarn color and the default text
				// below use it; without an application, a main window or an OrangeBrush resource
				// the chain yields null.
				string warningColor =
					(Application.Current?.MainWindow?.TryFindResource("OrangeBrush") as SolidColorBrush)?.Color
					.ToString();

				switch (_lastTaskStatus)
				{
					case EBackupTaskChangingEvent.ebcSuccessFinish:
						errorColor = (Application.Current?.MainWindow?.TryFindResource("AllowedGreenBrush") as SolidColorBrush)?.Color
							.ToString();
						break;

					case EBackupTaskChangingEvent.ebcSuccessWithWarn:
						errorColor = warningColor;
						break;

					default:
						errorColor = (Application.Current?.MainWindow?.TryFindResource("BlockedRedBrush") as SolidColorBrush)?.Color
							.ToString();
						break;
				}

				// Statuses without a case here fall to the default, which adds no date and uses
				// the warning color instead of the red chosen above.
				switch (_lastTaskStatus)
				{
					case EBackupTaskChangingEvent.ebcSuccessFinish:
						return ColoredStrWithDate(DTLocalization.GetString(4738), errorColor);

					case EBackupTaskChangingEvent.ebcOtherStatus:
					case EBackupTaskChangingEvent.ebcFailedCantMount:
					case EBackupTaskChangingEvent.ebcFailedSourceUnreachable:
					case EBackupTaskChangingEvent.ebcFailedDestinationUnreachable:
					case EBackupTaskChangingEvent.ebcFailedNoFreeSpace:
					case EBackupTaskChangingEvent.ebcFailedInvalidPassword:
						return ColoredStrWithDate(DTLocalization.GetString(6137), errorColor);

					case EBackupTaskChangingEvent.ebcFailedBackupProcess:
						return ColoredStrWithDate(DTLocalization.GetString(5010), errorColor);


					case EBackupTaskChangingEvent.ebcCanceled:
						return ColoredStrWithDate(DTLocalization.GetString(4249), errorColor);

					case EBackupTaskChangingEvent.ebcSuccessWithWarn:
						return ColoredStrWithDate(DTLocalization.GetString(6568), errorColor);

					default:
						return ColoredStr(DTLocalization.GetString(6570), warningColor);

				}
			}
		}

		public string LastStatusHint
		{
			get
			{
				// Only ebcOtherStatus and ebcSuccessWithWarn carry a hint; every other result
				// yields null.
				switch (_lastTaskStatus)
				{
					case EBackupTaskChangingEvent.ebcOtherStatus:
						return GetErrorIfOtherLastStatus();

					case EBackupTaskChangingEvent.ebcSuccessWithWarn:
						return DTLocalization.GetString(6569);

					default:
						return null;
				}
			}
		}

		public string SourceName
		{
			get { return _sourceName; }
			set
			{
				if (_sourceName == value)
					return;
				_sourceName = value;

				OnPropertyChanged("SourceName");
			}
		}

		public List<string> SourceList
		{
			get { return _sourceList; }
			set
			{
				// Compares references only, so changing the current list in place raises no
				// notification.
				if (_sourceList == value)
					return;
				_sourceList = value;

				OnPropertyChanged("SourceList");
			}
		}

		public string DestinationPath
		{
			get { return _destinationPath; }
			set
			{
				// Forward slashes become backslashes before the equality check, so "D:/Backup" and
				// "D:\Backup" count as the same path; null stays null.
				value = value?.Replace("/", @"\");
				if (_destinationPath == value)
					return;
				_destinationPath = value;
				OnPropertyChanged("DestinationPath");
			}
		}

		/// <summary>
		/// Wraps the text in a font tag whose color attribute is the given brush color string.
		/// </summary>
		private string ColoredStr(string str, string color)
		{
			return $"<font color=\"{color}\">{str}</font>";
		}

		/// <summary>
		/// Reads LastTryBackupTime as milliseconds since the Unix epoch. The base DateTime has
		/// unspecified kind, which ToLocalTime treats as UTC, so 86,400,000 becomes exactly one day
		/// after the epoch, shown in local time. Values above long.MaxValue make Convert.ToInt64
		/// throw OverflowException.
		/// </summary>
		private string ColoredStrWithDate(string str, string color)
		{
			var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			DateTime newDateTime =
				dtDateTime
					.AddMilliseconds(Convert.ToDouble(Convert.ToInt64(LastTryBackupTime))).ToLocalTime();
			// The localized pattern receives two format arguments: the colored text and the date
			// in the current culture's default format.
			return string.Format(DTLocalization.GetString(6571), $"<font color=\"{color}\">{str}</font>",
								 newDateTime.ToString());
		}
	}
}
