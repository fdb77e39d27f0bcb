/*
 * Builds the preferences window, passing it the application's current main window, for callers
 * using IPreferencesWindowFactory.
 */
using System.Windows;
using DotNetCommon.Interfaces;
using ObneVik.Preferences;

namespace ObneVik.ViewFactories
{
    public class DTLiteUltraPreferencesWindowFactory : IPreferencesWindowFactory
    {
        public Window CreatePreferencesWindow()
        {
            return new PreferencesWindow(Application.Current.MainWindow);
        }
    }
}
