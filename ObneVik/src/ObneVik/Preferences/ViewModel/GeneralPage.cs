/*
 * Backs the General preferences page. It loads each boolean option from Settings into a current
 * value and a baseline copy. Bound controls change the current values through properties that
 * raise PropertyChanged. IsAnyOptionChanged compares current values with their baselines. Apply
 * writes the values to Settings, sends analytics events for some changes, may ask before turning
 * the tray agent off, restarts the agent, applies a language switch and then calls InitValues so
 * the baselines match what was stored. The language list is built on first read of Languages,
 * which also sets the current and baseline language.
 */
using System.Collections.ObjectModel;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using ObneVik.Preferences.View;
using ObneVik.Preferences.ViewModel.Base;
using EngineLib;
using ObneVik.Utils;

namespace ObneVik.Preferences.ViewModel
{
    /// <summary>
    /// Each option follows one pattern: a backing field, an Old field holding the value last loaded
    /// from Settings, and a property whose setter ignores equal values so PropertyChanged is raised
    /// only on a real change.
    /// </summary>
    internal sealed class GeneralPage : PreferencesBasePage
    {
        /// <summary>
        /// Null until Languages is first read; CreateLanguagesCollection fills it.
        /// </summary>
        protected ObservableCollection<ViewModelItem<ILanguage>> languages;
        /// <summary>
        /// The selected language item; CreateLanguagesCollection also writes this field directly,
        /// bypassing the change notification of CurrentLanguage.
        /// </summary>
        public ViewModelItem<ILanguage> currentLanguage;
        public ViewModelItem<ILanguage> _currentLanguageOld;

        #region Members

        private bool _useTrayAgent;
        private bool _useTrayAgentOld;
        private bool _autorun;
        private bool _autorunOld;
        private bool _autoMount;
        private bool _autoMountOld;
        private bool _checkForUpdate;
        private bool _checkForUpdateOld;
        private bool _sendAnonymousStatistic;
        private bool _sendAnonymousStatisticOld;
        private bool _addToIC;
        private bool _addToICOld;
        private bool _isTransparencyEffects;
        private bool _isTransparencyEffectsOld;
        private bool _mountToNewDevice;
        private bool _mountToNewDeviceOld;
        private bool _mountToExistingDevice;
        private bool _mountToExistingDeviceOld;
        
        /// <summary>
        /// Baseline language: the active language when the list was built, replaced by
        /// ApplyLanguageChanges after a switch. It stays null, like currentLanguage, until
        /// Languages is read, so an unread list counts as no language change.
        /// </summary>
        public ViewModelItem<ILanguage> _oldLanguage;

        #endregion Members

        #region Constructors

        public GeneralPage(string icon, Localizable name)
            : base(icon, name)
        {
            InitValues();
        }

        #endregion Constructors

        /// <summary>
        /// Assigns each property (so bound controls get notifications) and its baseline in one
        /// statement. Runs from the constructor and at the end of Apply, so after a save the page
        /// reports no pending changes; the language baseline is not touched here.
        /// </summary>
        protected override void InitValues()
        {
            UseTrayAgent = _useTrayAgentOld = Settings.GetBool(SettingsOption.UseTrayAgent);
            Autorun = _autorunOld = Settings.GetBool(SettingsOption.Autostart);
            Automount = _autoMountOld = Settings.GetBool(SettingsOption.AutoMount);
            CheckForUpdate = _checkForUpdateOld = Settings.GetBool(SettingsOption.AutoUpdate);
            // These three options default to true when the setting is absent; the others use the
            // GetBool overload without a default.
            SendAnonymousStatistic = _sendAnonymousStatisticOld = Settings.GetBool(SettingsOption.AllowAnonymousReport, true);
            AddToIC = _addToICOld = Settings.GetBool(SettingsOption.AddToIC, true);
            IsTransparencyEffects = _isTransparencyEffectsOld = Settings.GetBool(SettingsOption.IsTransparencyEffects,  true);
            // Both mount choices come from one stored flag: MountToExistingDevice takes it and
            // MountToNewDevice its negation, so a load leaves exactly one of them true. Only
            // MountToExistingDevice is written back in Apply.
            MountToExistingDevice = _mountToExistingDeviceOld = Settings.GetBool("MountType", "GuiNamespace", false);
            MountToNewDevice = _mountToNewDeviceOld = !Settings.GetBool("MountType", "GuiNamespace", false);
        }

        #region Properties

        public bool UseTrayAgent
        {
            get { return _useTrayAgent; }
            set
            {
                if (value == _useTrayAgent)
                    return;

                _useTrayAgent = value;

                OnPropertyChanged("UseTrayAgent");
            }
        }

        public bool Autorun
        {
            get { return _autorun; }
            set
            {
                if (value == _autorun)
                    return;

                _autorun = value;

                OnPropertyChanged("Autorun");
            }
        }

        public bool Automount
        {
            get { return _autoMount; }
            set
            {
                if (value == _autoMount)
                    return;

                _autoMount = value;

                OnPropertyChanged("Automount");
            }
        }

        public bool CheckForUpdate
        {
            get { return _checkForUpdate; }
            set
            {
                if (value == _checkForUpdate)
                    return;

                _checkForUpdate = value;

                OnPropertyChanged("CheckForUpdate");
            }
        }

        public bool SendAnonymousStatistic
        {
            get { return _sendAnonymousStatistic; }
            set
            {
                if (value == _sendAnonymousStatistic)
                    return;

                _sendAnonymousStatistic = value;

                OnPropertyChanged("SendAnonymousStatistic");
            }
        }

        public bool AddToIC
        {
            get { return _addToIC; }
            set
            {
                if (value == _addToIC)
                    return;

                _addToIC = value;

                OnPropertyChanged("AddToIC");
            }
        }

        public bool IsTransparencyEffects
        {
            get { return _isTransparencyEffects; }
            set
            {
                if (value == _isTransparencyEffects)
                    return;

                _isTransparencyEffects = value;

                OnPropertyChanged("IsTransparencyEffects");
            }
        }

        /// <summary>
        /// Always false, so anything bound to it sees the transparency option as hidden.
        /// </summary>
        public bool IsTransparencyEffectsVisible
        {
            get { return false; }
        }

        public bool MountToNewDevice
        {
            get { return _mountToNewDevice; }
            set
            {
                if (_mountToNewDevice == value)
                    return;

                _mountToNewDevice = value;

                OnPropertyChanged("MountToNewDevice");
            }
        }

        public bool MountToExistingDevice
        {
            get { return _mountToExistingDevice; }
            set
            {
                if (_mountToExistingDevice == value)
                    return;

                _mountToExistingDevice = value;

                OnPropertyChanged("MountToExistingDevice");
            }
        }

        #endregion Properties

        /// <summary>
        /// Returns true on the first current value that differs from its baseline. Autorun counts
        /// only while UseTrayAgent is on, matching Apply, which stores Autostart as UseTrayAgent
        /// &amp;&amp; Autorun; with the agent off, flipping Autorun reports no change.
        /// </summary>
        protected override bool IsAnyOptionChanged()
        {
            if (UseTrayAgent != _useTrayAgentOld)
                return true;

            if (UseTrayAgent && Autorun != _autorunOld)
                return true;

            if (Automount != _autoMountOld)
                return true;

            if (CheckForUpdate != _checkForUpdateOld)
                return true;

            if (MountToExistingDevice != _mountToExistingDeviceOld)
                return true;

            if (MountToNewDevice != _mountToNewDeviceOld)
                return true;

            if (AddToIC != _addToICOld)
                return true;

            if (SendAnonymousStatistic != _sendAnonymousStatisticOld)
                return true;

            if (IsTransparencyEffects != _isTransparencyEffectsOld)
                return true;

            if (CurrentLanguage != _oldLanguage)
                return true;

            return false;
        }

        /// <summary>
        /// Same as Apply(true).
        /// </summary>
        public override void Apply()
        {
            Apply(true);
        }

        public override void Apply(bool throwErrorMessages)
        {
            // Stored values are read before the Settings.SetBool calls below, so analytics events
            // fire only when the saved value really changes.
            var oldSendAnonymousStatistic = Settings.GetBool(SettingsOption.AllowAnonymousReport, true);
            // Sends the new statistics choice as an event before that choice is saved.
            if (SendAnonymousStatistic != oldSendAnonymousStatistic)
                new DotNetCommon.Utils.SenderGoogleAnalytics().SendMessageEvent("OptionChanges", "AllowStat", SendAnonymousStatistic.ToString(), 0, true);

            var oldIsTransparencyEffects = Settings.GetBool(SettingsOption.IsTransparencyEffects, true);
            // Only a switch from on to off sends an event; turning transparency on sends none.
            if (oldIsTransparencyEffects != IsTransparencyEffects && !IsTransparencyEffects)
                new SenderGoogleAnalytics().SendMessageEvent("Application", "Theme", "TransparencyOFF", 0, false);
            
            Settings.SetBool(SettingsOption.AllowAnonymousReport, SendAnonymousStatistic);
            Settings.SetBool(SettingsOption.AutoUpdate, CheckForUpdate);
            Settings.SetBool(SettingsOption.AddToIC, AddToIC);

            var oldUseAgent = Settings.GetBool(SettingsOption.UseTrayAgent);
            // Confirmation is asked only when the agent goes from stored true to false. Any answer
            // other than Yes sets UseTrayAgent back to true before it is saved below.
            if (oldUseAgent != UseTrayAgent && !UseTrayAgent)
            {
                //Show warning message.
                var windowsShutDownWarning = DTLocalization.GetString(6221);
                if (DTMessageBox.Show(windowsShutDownWarning, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) !=
                    System.Windows.MessageBoxResult.Yes)
                {
                    UseTrayAgent = true;
                }
            }
            // Any change of the transparency setting shows a message formatted with one fixed
            // string argument.
            if (oldIsTransparencyEffects != IsTransparencyEffects)
            {
                DTMessageBox.Show(string.Format(DTLocalization.GetString(8316), "DAEMON Tools Lite"));
            }
            Settings.SetBool(SettingsOption.IsTransparencyEffects, IsTransparencyEffects);
            Settings.SetBool(SettingsOption.UseTrayAgent, UseTrayAgent);
            // Runs after UseTrayAgent is saved, so it sees the value left by the confirmation
            // above.
            BaseApp.UseAgent();
            
            // Autostart is stored only together with the tray agent: UseTrayAgent false and
            // Autorun true save false.
            Settings.SetBool(SettingsOption.Autostart, UseTrayAgent && Autorun);
            Settings.SetBool(SettingsOption.AutoMount, Automount);

            // Compared with the stored flag before it is overwritten, so the event is sent only
            // when the mount mode actually changes.
            if (MountToExistingDevice != Settings.GetBool("MountType", "GuiNamespace", false))
                new SenderGoogleAnalytics().SendMessageEvent("OptionChanges", "Mount options", MountToExistingDevice ? "Mount to existing" : "Quick mount", 0, false);
            Settings.SetBool("MountType", "GuiNamespace", MountToExistingDevice);
            // Must run here because InitValues does not reset the language baseline;
            // ApplyLanguageChanges updates _oldLanguage itself.
            ApplyLanguageChanges();

            // Reloads every option and its baseline from Settings, so IsAnyOptionChanged returns
            // false until the user edits again.
            InitValues();
        }
        
        /// <summary>
        /// Activates the selected language in the engine, then notifies TranslationManager so
        /// localized text refreshes, then records the selection as the new baseline. If the tray
        /// agent is in use, it is shut down and started again after the switch. Nothing happens
        /// when the selection equals the baseline, including when Languages was never read.
        /// </summary>
        public void ApplyLanguageChanges()
        {
            if (CurrentLanguage != _oldLanguage)
            {
                EngineHelper.DaemonEngine.GetLanguageManager().SetActiveLanguage(CurrentLanguage.Value);

                TranslationManager.Instance.OnLanguageChanged();

                _oldLanguage = CurrentLanguage;

                if (UseTrayAgent)
                {
                    BaseApp.ShutdownAgent();
                    BaseApp.UseAgent();
                }
            }
        }

        /// <summary>
        /// Builds one item per engine language, labeled with its native name, or "native (name)"
        /// when the two differ; for example native "Deutsch" and name "German" give "Deutsch
        /// (German)". The item whose GetName matches the active language becomes both the selection
        /// and the baseline; if none matches, the first item is used. With no languages, the
        /// indexing at the end throws ArgumentOutOfRangeException.
        /// </summary>
        private void CreateLanguagesCollection()
        {
            languages = new ObservableCollection<ViewModelItem<ILanguage>>();

            var languageManager = EngineHelper.DaemonEngine.GetLanguageManager();
            var count = languageManager.GetLanguagesCount();
            var index = 0;

            // idx advances in step with i and holds the position of the item just added.
            var idx = 0;

            var activeLng = languageManager.GetActiveLanguage().GetName();

            for (var i = 0; i < count; i++)
            {
                var lang = languageManager.GetLanguageByIdx(i);
                var name = lang.GetName();
                var nativeName = lang.GetNativeName();
                if (name == nativeName)
                    languages.Add(new ViewModelItem<ILanguage>(nativeName, lang));
                else
                    languages.Add(new ViewModelItem<ILanguage>(nativeName + " (" + name + ")", lang));

                if (activeLng == name)
                    index = idx;
                idx++;
            }
            // Sets the field directly, so no PropertyChanged is raised for CurrentLanguage here.
            currentLanguage = languages[index];
            _oldLanguage = languages[index];
        }

        public ViewModelItem<ILanguage> CurrentLanguage
        {
            get
            {
                return currentLanguage;
            }
            set
            {
                if (currentLanguage == value)
                    return;

                currentLanguage = value;

                OnPropertyChanged("CurrentLanguage");
            }
        }

        /// <summary>
        /// Builds the list on the first read; later reads return the same collection.
        /// </summary>
        public ObservableCollection<ViewModelItem<ILanguage>> Languages
        {
            get
            {
                if (languages == null)
                    CreateLanguagesCollection();

                return languages;
            }
        }
    }
}
