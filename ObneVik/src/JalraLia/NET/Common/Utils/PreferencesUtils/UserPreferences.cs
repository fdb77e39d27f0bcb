/*
 * Keeps the user's on/off confirmation preferences. Each one is read from the settings store,
 * under one section, when a UserPreferences is created, and is on when absent. It can be changed
 * through its property, and it is written back only when Save is called. BooleanSetting pairs a
 * stored name with its value and converts to and from bool, so callers test and assign preferences
 * as plain flags.
 */
using JalraLia.NET.Common.Utils;

namespace JalraLia.NET.Common.Utils.PreferencesUtils
{
    /// <summary>
    /// One on/off preference with its name in the settings store. It reads as a bool, and a bool
    /// assigned to a preference property sets that preference's value.
    /// </summary>
    public class BooleanSetting
    {
        public BooleanSetting(string name, bool value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public bool Value { get; set; }

        public static implicit operator bool(BooleanSetting setting)
        {
            // A null setting reads as false.
            return setting != null && setting.Value;
        }

        public static implicit operator BooleanSetting(bool value)
        {
            // A setting made from a bool has no name; the UserPreferences setters copy only its
            // Value into the named setting, so the stored name is kept.
            return new BooleanSetting(null, value);
        }
    }

    /// <summary>
    /// The confirmations the user may switch off, read from the settings store when created and
    /// written back by Save.
    /// </summary>
    public class UserPreferences
    {
        private const string Section = "GuiNamespace";

        /// <summary>
        /// Field initializers run at construction, so each new instance reads the store afresh; a
        /// value saved by another instance is not seen until a new one is made.
        /// </summary>
        private readonly BooleanSetting _confirmDeleteImage = Load("ConfirmDeleteImage");
        private readonly BooleanSetting _confirmExitGui = Load("ConfirmExitGui");
        private readonly BooleanSetting _confirmExitTray = Load("ConfirmExitTray");
        private readonly BooleanSetting _confirmUnmountAll = Load("ConfirmUnmountAll");
        private readonly BooleanSetting _confirmRemoveAll = Load("ConfirmRemoveAll");
        private readonly BooleanSetting _confirmDeleteInvalidImages = Load("ConfirmDeleteInvalidImages");
        private readonly BooleanSetting _confirmImageIsInUse = Load("ConfirmImageIsInUse");
        private readonly BooleanSetting _confirmEnableBackupTasks = Load("ConfirmEnableBackupTasks");
        private readonly BooleanSetting _confirmRemoveBackupTasks = Load("ConfirmRemoveBackupTasks");
        private readonly BooleanSetting _confirmStartBackupTasks = Load("ConfirmStartBackupTasks");

        private static BooleanSetting Load(string name)
        {
            // GetBool stores true as 1; an absent value, or one that cannot be read as a number,
            // comes back as true.
            return new BooleanSetting(name, RegistryHelper.GetBool(Section, name, true));
        }

        /// <summary>
        /// Assigning replaces only the value, never the field, so Save writes it under its own
        /// name; assigning null sets false.
        /// </summary>
        public BooleanSetting ConfirmDeleteImage { get { return _confirmDeleteImage; } set { _confirmDeleteImage.Value = value; } }
        public BooleanSetting ConfirmExitGui { get { return _confirmExitGui; } set { _confirmExitGui.Value = value; } }
        public BooleanSetting ConfirmExitTray { get { return _confirmExitTray; } set { _confirmExitTray.Value = value; } }
        public BooleanSetting ConfirmUnmountAll { get { return _confirmUnmountAll; } set { _confirmUnmountAll.Value = value; } }
        public BooleanSetting ConfirmRemoveAll { get { return _confirmRemoveAll; } set { _confirmRemoveAll.Value = value; } }
        public BooleanSetting ConfirmDeleteInvalidImages { get { return _confirmDeleteInvalidImages; } set { _confirmDeleteInvalidImages.Value = value; } }
        public BooleanSetting ConfirmImageIsInUse { get { return _confirmImageIsInUse; } set { _confirmImageIsInUse.Value = value; } }
        public BooleanSetting ConfirmEnableBackupTasks { get { return _confirmEnableBackupTasks; } set { _confirmEnableBackupTasks.Value = value; } }
        public BooleanSetting ConfirmRemoveBackupTasks { get { return _confirmRemoveBackupTasks; } set { _confirmRemoveBackupTasks.Value = value; } }
        public BooleanSetting ConfirmStartBackupTasks { get { return _confirmStartBackupTasks; } set { _confirmStartBackupTasks.Value = value; } }

        public void Save()
        {
            // Every preference is written as 0 or 1 through SetValue, whether it changed or not.
            foreach (BooleanSetting setting in new[] { _confirmDeleteImage, _confirmExitGui, _confirmExitTray,
                _confirmUnmountAll, _confirmRemoveAll, _confirmDeleteInvalidImages, _confirmImageIsInUse,
                _confirmEnableBackupTasks, _confirmRemoveBackupTasks, _confirmStartBackupTasks })
            {
                RegistryHelper.SetValue(Section, setting.Name, setting.Value);
            }
        }
    }
}
