/*
 * Shows a message box whose "do not remind" checkbox is stored in a BooleanSetting and saved
 * through the static Preferences. Show requires Preferences to be set, suppresses the last wait
 * dialog while the box is modal, and restores it afterwards. When the setting is false, the box is
 * never displayed and Show returns defResult. When the box closes, OnClosing writes the inverted
 * checkbox state into the setting and saves preferences.
 */
using System;
using System.ComponentModel;
using System.Windows;
using JalraLia.NET.Common.DSBaseWindow;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.PreferencesUtils;
using JalraLia.NET.Common.View.SecondaryWindows;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DotNetCommon;

namespace ObneVik.View.SecondaryWindows
{
    // this class is created, because the needed functionality could not be put in base class properly
    public class MessageBoxWithDoNotShowFromSettings : MessageBoxWithDoNotShowLogicBase
    {
        /// <summary>
        /// True means the box is displayed; OnClosing sets it to false once the user ticks "do not
        /// remind".
        /// </summary>
        public BooleanSetting SettingsItem { get; set; }

        /// <summary>
        /// The singleton object with all preferences
        /// </summary>
        /// <remarks>
        /// The object must be initialized before MessageBox creation. 
        /// </remarks>
        public static UserPreferences Preferences { get; set; }

        private MessageBoxWithDoNotShowFromSettings(Window owner, string text, string title, MessageBoxButton button, MessageBoxImage icon, string okText,  BooleanSetting settingsToUpdate, bool okIsUacButton = false, double timeout = 0) : 
                            base(owner, text, title, button, icon, okText, okIsUacButton, timeout)
        {
            DoNotRemindCheckboxText = DTLocalization.GetString(6373);

            SettingsItem = settingsToUpdate;
        }

        public static MessageBoxResult Show(Window owner, string text, string title, MessageBoxButton button, MessageBoxImage icon, string okText, BooleanSetting settingsToUpdate, MessageBoxResult defResult = MessageBoxResult.Yes, bool btnOkIsUac = false, double timeout = 0)
        {
            // Throws before anything is built, so nothing is shown or saved.
            if (Preferences == null)
                throw new InvalidOperationException("Please initialize static UserPreferences property first");

            // Stops the wait dialog from appearing over this modal box; afterwards the flag is set
            // to true rather than back to its earlier value.
            if (WaitDialog.LastWaitDialog != null)
                WaitDialog.LastWaitDialog.DialogShouldBeShown = false;

            var mb = new MessageBoxWithDoNotShowFromSettings(owner, text, title, button, icon, okText, settingsToUpdate, btnOkIsUac, timeout);
            mb.ShowDialog(); 

            if (WaitDialog.LastWaitDialog != null)
                WaitDialog.LastWaitDialog.DialogShouldBeShown = true;

            // A box that was skipped is removed from the owner's child list, since it never
            // appeared.
            if (mb.WasNotShown && mb.Owner is PositionStateRememberingWindow)
            {
                ((PositionStateRememberingWindow)mb.Owner).RemoveChildWindow(mb);
            }

            // Example: the setting is false, so ShowDialog sets both flags and Show returns
            // defResult, Yes by default. A box that was displayed returns WindowResult even if the
            // checkbox was ticked.
            return mb.IsDoNotRemind && mb.WasNotShown ? defResult : mb.WindowResult;
        }

        /// <summary>
        /// Hides rather than overrides the base method, so the setting check runs only when the
        /// call goes through this type, as Show does.
        /// </summary>
        public void ShowDialog()
        {
            if (SettingsItem)
            {
                base.ShowDialog();
            }
            else
            {
                WasNotShown = true;
                IsDoNotRemind = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SettingsItem.Value = !IsDoNotRemind;
            Preferences.Save();

            base.OnClosing(e);
        }
    }
}
