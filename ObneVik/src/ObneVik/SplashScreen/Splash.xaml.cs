using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.SplashScreen
{
    public class Splash : Window, System.Windows.Markup.IComponentConnector
    {
        private static Splash _splashScreen;

        private bool _contentLoaded;

        public Splash()
        {
            InitializeComponent();
        }

        public static void ShowSplash()
        {
            _splashScreen = new Splash();
            _splashScreen.Loaded += (sender, args) => _splashScreen.Top = SystemParameters.VirtualScreenHeight / 3 - _splashScreen.ActualHeight / 2;
            _splashScreen.Show();
        }

        public static void HideSplash()
        {
            if (_splashScreen != null) _splashScreen.Close();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;
            var resourceLocater = new Uri("/DTLite;component/splashscreen/splash.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) => _contentLoaded = true;
    }
}
