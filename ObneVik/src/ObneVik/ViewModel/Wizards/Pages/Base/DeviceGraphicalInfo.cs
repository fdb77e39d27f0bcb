/*
 * Abstract wizard page view model that turns the free, used, planned and maximum space of the
 * target media into bindable visibility flags, size texts and percentages for a capacity panel.
 * SetDiscInfoPanelStatus picks one DiscInfoPanelStatus from these figures. Assigning
 * InfoPanelStatus then calls RefreshDeviceGraphicalInfo, which raises change notifications for
 * every derived property so bindings re-read them. The PlannedSpace and NeedErase setters re-run
 * SetDiscInfoPanelStatus; NeedErase does this through the overridable OnAfterEraseChanged. The
 * FreeSpace and UsedSpace setters only notify, so callers re-run the status after changing them.
 * While NeedErase is set, free space reads as the whole capacity.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows;
using static DotNetCommon.BaseAppCore;
using ObneVik.Interfaces;
using ObneVik.Utils;
using ObneVik.Utils.Droid2Go;
using ObneVik.ViewModel.Wizards.Base;
using EngineLib;

#endregion

namespace ObneVik.ViewModel.Wizards.Pages.Base
{
    public abstract class DeviceGraphicalInfo : DTWizardPageBaseVM, IDeviceGraphicalInfo, INotifyPropertyChanged
    {
        private bool _isBurnMode;

        /// <summary>
        /// These fields keep the raw counts as assigned. The FreeSpace getter reports MaxSpace
        /// instead while NeedErase is set, but _freeSpace keeps its stored value.
        /// </summary>
        protected long _freeSpace;
        protected long _usedSpace;
        private long _plannedSpace;

        private DiscInfoPanelStatus _discInfoPanelStatus;
        private string _fileSystemStr;

        private bool _needErase;

        /// <summary>
        /// Assigns through the property, so moving from the false default raises IsBurnMode. The
        /// panel status is not computed here.
        /// </summary>
        public DeviceGraphicalInfo(DTWizardBase wizard, bool isBurnMode = true, bool isEditMode = false)
            : base(wizard)
        {
            IsBurnMode = isBurnMode;
        }
        
        public abstract string MediaTypeStr { get; }

        public bool IsBurnMode
        {
            get { return _isBurnMode; }
            set
            {
                if (_isBurnMode == value)
                    return;
                _isBurnMode = value;
                OnPropertyChanged("IsBurnMode");
            }
        }

        /// <summary>
        /// Only raises notifications, from a fixed list, and recomputes nothing. The derived
        /// getters must therefore already see current figures. InfoPanelStatus calls this on every
        /// assignment.
        /// </summary>
        public void RefreshDeviceGraphicalInfo()
        {
            OnPropertyChanged("VisibilityNoDeviceFill");
            OnPropertyChanged("VisibilityEmptyDeviceFill");
            OnPropertyChanged("VisibilityUsedSpaceFill");
            OnPropertyChanged("VisibilityPlannedSpaceFill");
            OnPropertyChanged("VisibilityExceededSpaceFill");
            OnPropertyChanged("VisibilityFinalized");

            OnPropertyChanged("VisibilityLegend");
            OnPropertyChanged("VisibilityFreeSpaceLegend");
            OnPropertyChanged("VisibilityUsedSpaceLegend");
            OnPropertyChanged("VisibilityPlannedSpaceLegend");
            OnPropertyChanged("VisibilityExceededSpaceLegend");

            OnPropertyChanged("AvailableSpaceStr");
            OnPropertyChanged("UsedSpaceStr");
            OnPropertyChanged("PlannedSpaceStr");
            OnPropertyChanged("ExceededSpaceStr");
            OnPropertyChanged("FileSystemStr");
            OnPropertyChanged("MediaSizeStr");
            OnPropertyChanged("MediaTypeStr");
            OnPropertyChanged("ExceededSpaceStr");
            OnPropertyChanged("UsedSpacePercentage");
            OnPropertyChanged("PlannedSpacePercentage");
            OnPropertyChanged("FinalizeEnabled");
            OnPropertyChanged("AvailableImageTypes");
            OnPropertyChanged("VisibilityNeedErase");

            OnPropertyChanged("CurrentMaxDiscSpace");

            OnPropertyChanged("SpeedEnabled");
            OnPropertyChanged("CopyOnFlyEnabled");

            OnPropertyChanged("NextIsEnabled");

            // Update Available space label
            OnPropertyChanged("DT10YouAreUsingSpaceStr");//"You are using ({0}) of {1}"
        }

        /// <summary>
        /// Each fill visibility maps its status to Visible and uses Hidden otherwise. Hidden,
        /// unlike Collapsed, keeps the element's layout space.
        /// </summary>
        public Visibility VisibilityNoDeviceFill
        {
            get
            {
                if (InfoPanelStatus != DiscInfoPanelStatus.NoDisc)
                    return Visibility.Hidden;

                return Visibility.Visible; ;
            }
        }

        /// <summary>
        /// Visible for three statuses, so it shows together with the used or planned fill. It does
        /// not show with the exceeded, finalized or no-disc states.
        /// </summary>
        public Visibility VisibilityEmptyDeviceFill
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.EmptyDiscShow ||
                    InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow ||
                    InfoPanelStatus == DiscInfoPanelStatus.PlannedShow)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public virtual Visibility VisibilityUsedSpaceFill
        {
            get
            {
                if (InfoPanelStatus != DiscInfoPanelStatus.UsedSpaceShow)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public virtual Visibility VisibilityPlannedSpaceFill
        {
            get
            {
                if (InfoPanelStatus != DiscInfoPanelStatus.PlannedShow)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public virtual Visibility VisibilityExceededSpaceFill
        {
            get
            {
                if (InfoPanelStatus != DiscInfoPanelStatus.ExceededSpaceShow)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public Visibility VisibilityFinalized
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.FinalizedShow)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collapses the whole legend while the wizard is locked, whatever the status. Otherwise it
        /// shows for every status except NoDisc.
        /// </summary>
        public Visibility VisibilityLegend
        {
            get
            {
                if (!Wizard.IsWizardUnlocked)
                    return Visibility.Collapsed;
                return (InfoPanelStatus != DiscInfoPanelStatus.NoDisc) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shown for empty, used and exceeded media. With PlannedShow it shows only for the listed
        /// project types; other wizards in the planned state collapse it.
        /// </summary>
        public virtual Visibility VisibilityFreeSpaceLegend
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.EmptyDiscShow
                    || InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow
                    || InfoPanelStatus == DiscInfoPanelStatus.ExceededSpaceShow
                    || (InfoPanelStatus == DiscInfoPanelStatus.PlannedShow
                        && (Wizard.WizardType == ProjectType.VirtualProject
                            || Wizard.WizardType == ProjectType.BurnAudio
                            || Wizard.WizardType == ProjectType.BurnData
                            || Wizard.WizardType == ProjectType.CreateAudioImage
                            || Wizard.WizardType == ProjectType.CreateDataImage
                            || Wizard.WizardType == ProjectType.WriteProtectedData)))
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public virtual Visibility VisibilityUsedSpaceLegend
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.FinalizedShow ||
                    InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible in every status except FinalizedShow, NoDisc included.
        /// </summary>
        public virtual Visibility VisibilityPlannedSpaceLegend
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.FinalizedShow)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public virtual Visibility VisibilityExceededSpaceLegend
        {
            get
            {
                if (InfoPanelStatus == DiscInfoPanelStatus.FinalizedShow)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public virtual string FileSystemStr
        {
            get { return _fileSystemStr; }
            set
            {
                if (_fileSystemStr == value)
                    return;
                _fileSystemStr = value;
                OnPropertyChanged("FileSystemStr");
            }
        }

        public virtual string MediaSizeStr
        {
            get
            {
                // Returns null when there is no media type text. Otherwise it returns the MaxSpace
                // size in parentheses with a leading space.
                return MediaTypeStr == null ? null : " (" + EngineHelper.GetFileSizeString(MaxSpace) + ")";
            }
        }

        public virtual string AvailableSpaceStr
        {
            get
            {
                // Finalized media report zero available. A negative AvailableSpace, meaning
                // planned data overflows, is shown as zero here and reported through
                // ExceededSpaceStr instead.
                if (InfoPanelStatus == DiscInfoPanelStatus.FinalizedShow)
                    return EngineHelper.GetFileSizeString(0);
                return EngineHelper.GetFileSizeString(AvailableSpace > 0 ? AvailableSpace : 0);
            }
        }

        public virtual string PlannedSpaceStr
        {
            get
            {
                return EngineHelper.GetFileSizeString(PlannedSpace);
            }
        }

        public virtual string ExceededSpaceStr
        {
            get
            {
                // ExceededSpace is negative while space remains, so it is clamped to zero.
                return EngineHelper.GetFileSizeString(ExceededSpace > 0 ? ExceededSpace : 0);
            }
        }

        public virtual string UsedSpaceStr
        {
            get
            {
                // With an erase pending, the current contents count as gone: the text shows zero
                // while UsedSpace keeps its value.
                return EngineHelper.GetFileSizeString(NeedErase? 0 : UsedSpace);
            }
        }

        /// <summary>
        /// Fills the two-slot localized format with the space in use after the operation and with
        /// MaxSpace. For example, with 1 GB used, 2 GB planned and no erase, the first slot gets 3
        /// GB; with an erase pending it gets only the 2 GB planned. If the lookup throws, the fixed
        /// error text is returned. If only the formatting throws, the unformatted localized text is
        /// returned.
        /// </summary>
        public virtual string DT10YouAreUsingSpaceStr
        {//"You are using ({0}) of {1}"
            get
            {
                var result = "LOCALIZATION ERROR STRING BAD FORMAT";
                try
                {//"You are using ({0}) of {1}"

                    result = Localization.GetString(8978);

                    result = string.Format(result,
                        EngineHelper.GetFileSizeString(NeedErase ? PlannedSpace : (UsedSpace+PlannedSpace)),
                        EngineHelper.GetFileSizeString(MaxSpace));
                }
                catch (Exception){}
                return result;
            }
        }

        public DiscInfoPanelStatus InfoPanelStatus
        {
            get { return _discInfoPanelStatus; }
            // There is no equality check. Every assignment, even of the same status, raises the
            // full notification list.
            set
            {
                _discInfoPanelStatus = value;
                RefreshDeviceGraphicalInfo();
            }
        }

        public DiskType CurrentDiskType { get; set; }

        /// <summary>
        /// Collapsed for non-rewritable media. On rewritable media it is also collapsed when used
        /// or free space is zero, unless an erase is already requested. So it stays hidden for a
        /// blank or full disc and shows for a partly used one; once NeedErase is true it shows for
        /// any rewritable disc.
        /// </summary>
        public virtual Visibility VisibilityNeedErase
        {
            get
            {
                if (UsedSpace == 0 || FreeSpace == 0)
                {
                    if (!NeedErase)
                        return Visibility.Collapsed;
                }
                if (!EngineHelper.IsRWDisc(CurrentDiskType))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Always notifies, even when the value is unchanged. The erase-dependent texts are raised
        /// first, then OnAfterEraseChanged recomputes the status, and the usage label is raised
        /// last.
        /// </summary>
        public virtual bool NeedErase
        {
            get { return _needErase; }
            set
            {
                _needErase = value;
                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("UsedSpaceStr");
                OnPropertyChanged("NeedErase");
                OnAfterEraseChanged();
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        /// <summary>
        /// The default hook recomputes the panel status. An override that skips the base call
        /// leaves the status as it was before the erase flag changed.
        /// </summary>
        protected virtual void OnAfterEraseChanged()
        {
            SetDiscInfoPanelStatus();
        }

        /// <summary>
        /// While an erase is pending, the whole capacity counts as free. The setter compares and
        /// stores the raw field and does not recompute the panel status, so callers call
        /// SetDiscInfoPanelStatus after updating space figures.
        /// </summary>
        public virtual long FreeSpace
        {
            get { return NeedErase? MaxSpace : _freeSpace; }
            set
            {
                if (_freeSpace == value)
                    return;
                _freeSpace = value;
                OnPropertyChanged("FreeSpace");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }


        /// <summary>
        /// Like FreeSpace, this setter notifies only the value and the usage label and leaves the
        /// panel status unchanged.
        /// </summary>
        public virtual long UsedSpace
        {
            get { return _usedSpace; }
            set
            {
                if (_usedSpace == value)
                    return;

                _usedSpace = value;
                OnPropertyChanged("UsedSpace");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        /// <summary>
        /// Example: 500 MB free and 700 MB planned give -200 MB, which ExceededSpace turns into 200
        /// MB over. With an erase pending, the full MaxSpace is the base instead of free space.
        /// </summary>
        public virtual long AvailableSpace
        {
            get { return (NeedErase? MaxSpace : FreeSpace) - PlannedSpace; }
        }

        /// <summary>
        /// There is no equality check. The status is recomputed before the size texts are raised.
        /// </summary>
        public virtual long PlannedSpace
        {
            get { return _plannedSpace; }
            set
            {
                _plannedSpace = value;
                SetDiscInfoPanelStatus();
                OnPropertyChanged("PlannedSpaceStr");
                OnPropertyChanged("ExceededSpaceStr");
                OnPropertyChanged("AvailableSpaceStr");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        public virtual long ExceededSpace
        {
            get { return -AvailableSpace; }
        }


        /// <summary>
        /// -1 marks an unset maximum. Any value of 0 or more overrides the computed one, and 0
        /// makes SetDiscInfoPanelStatus report NoDisc.
        /// </summary>
        protected long _maxSpace = -1;
        public virtual long MaxSpace
        {
            // Without an explicit maximum, this is free plus used: 3 GB free and 1 GB used give 4
            // GB. It reads _freeSpace rather than FreeSpace because FreeSpace returns MaxSpace
            // while NeedErase is set, and the two getters would then call each other endlessly.
            get { return _maxSpace >=0 ? _maxSpace : _freeSpace + UsedSpace;}
            set { _maxSpace = value; }
        }

        /// <summary>
        /// Used space as a share of capacity, capped at 100, and 0 when MaxSpace is not positive.
        /// For example, 1 GB used of 4 GB gives 25.
        /// </summary>
        public virtual double UsedSpacePercentage
        {
            get
            {
                var result = (double)0;

                result = MaxSpace > 0 ? ((UsedSpace) * 100.0 / (MaxSpace)) : 0;

                if (result > 100) result = 100;

                return result;
            }
        }

        /// <summary>
        /// Same scale as UsedSpacePercentage. Planned data that overflows, such as 5 GB on 4 GB,
        /// shows as 100, and the excess appears only through ExceededSpace.
        /// </summary>
        public virtual double PlannedSpacePercentage
        {
            get
            {
                if (MaxSpace > 0)
                {
                    var percent = PlannedSpace * 100.0 / (MaxSpace);
                    if (percent > 100) percent = 100;
                    return percent;
                }
                return 0;
            }
        }

        #region Empty disc

        // As we get info from linked controls we need to refresh the Disc info panel
        public void SetDiscInfoPanelStatus()
        {
            // Checks run in a fixed order and the first match wins, so each later test assumes the
            // earlier ones failed. Finalized needs a media type text, some used space and no free
            // space. GrabImage, BurnData and BurnAudio wizards skip it and fall through to the
            // other checks.
            if (!string.IsNullOrEmpty(MediaTypeStr) && UsedSpace > 0 && FreeSpace == 0)
            {
                // If finalized shows Finalized Graphic
                // Finalized is not possible with this wizards
                if (Wizard.WizardType != ProjectType.GrabImage &&
                    Wizard.WizardType != ProjectType.BurnData &&
                    Wizard.WizardType != ProjectType.BurnAudio)
                {
                    InfoPanelStatus = DiscInfoPanelStatus.FinalizedShow;
                    return;
                }
            }

            // Without an explicit maximum, this means free and used are both zero.
            if (MaxSpace == 0)
            {
                InfoPanelStatus = DiscInfoPanelStatus.NoDisc;
                return;
            }

            // Tested before the planned case, so an overflow wins even though planned space is
            // then positive.
            if (ExceededSpace > 0)
            {
                InfoPanelStatus = DiscInfoPanelStatus.ExceededSpaceShow;
                return;
            }

            if (PlannedSpace > 0 // if is empty, because it doesn't exist or it is rewritable, and there are planned space informs it
                || NeedErase // If we need to erase the media inform it as "Planned" too
                || !IsBurnMode) // If is not in burning mode (for example write protecting) show "Planned".

            {
                InfoPanelStatus = DiscInfoPanelStatus.PlannedShow;
                return;
            }

            // If no branch matches, InfoPanelStatus keeps its previous value and no refresh is
            // raised. An example is an explicit MaxSpace with used and free both zero and nothing
            // planned.
            if (UsedSpace == 0 && FreeSpace > 0 && PlannedSpace == 0)
            {
                InfoPanelStatus = DiscInfoPanelStatus.EmptyDiscShow;
                return;
            }

            if (PlannedSpace == 0 && UsedSpace > 0)
            {
                InfoPanelStatus = DiscInfoPanelStatus.UsedSpaceShow;
                return;
            }
        }

        #endregion
    }
}
