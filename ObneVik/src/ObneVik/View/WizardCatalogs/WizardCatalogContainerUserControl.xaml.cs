/*
 * Catalog tile control whose icon, title, name and two column elements are dependency properties
 * filled from XAML or bindings. It inherits WizardCatalogType and IsFeatureActivated from
 * WizardCatalogItemViewBase, and both click handlers depend on that inherited catalog type. One
 * handler opens the license window for the feature. The other passes the feature GUID to
 * BaseApp.LearnMore and sends an analytics event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DotNetCommon;
using DotNetCommon.Utils;

namespace ObneVik.View.WizardCatalogs
{
    public partial class WizardCatalogContainerUserControl : WizardCatalogItemViewBase
    {
        #region Dependency properties

        /// <summary>
        /// All five properties default to null until markup or a binding sets them, and none has a
        /// change callback, so setting them runs no code here.
        /// </summary>
        public static readonly DependencyProperty WizardCatalogIconProperty =
            DependencyProperty.Register("WizardCatalogIcon", typeof(ImageSource), typeof(WizardCatalogContainerUserControl), new PropertyMetadata(null));
        public static readonly DependencyProperty WizardCatalogTitleProperty =
            DependencyProperty.Register("WizardCatalogTitle", typeof(string), typeof(WizardCatalogContainerUserControl), new PropertyMetadata(null));
        public static readonly DependencyProperty WizardCatalogNameProperty =
            DependencyProperty.Register("WizardCatalogName", typeof(string), typeof(WizardCatalogContainerUserControl), new PropertyMetadata(null));
        public static readonly DependencyProperty Column1Property =
            DependencyProperty.Register("Column1", typeof(UIElement), typeof(WizardCatalogContainerUserControl), new PropertyMetadata(null));
        public static readonly DependencyProperty Column2Property =
            DependencyProperty.Register("Column2", typeof(UIElement), typeof(WizardCatalogContainerUserControl), new PropertyMetadata(null));

        #endregion
        #region Properties
        public ImageSource WizardCatalogIcon
        {
            get { return (ImageSource)GetValue(WizardCatalogIconProperty); }
            set { SetValue(WizardCatalogIconProperty, value); }
        }
        public string WizardCatalogTitle
        {
            get { return (string)GetValue(WizardCatalogTitleProperty); }
            set { SetValue(WizardCatalogTitleProperty, value); }
        }
        public string WizardCatalogName
        {
            get { return (string)GetValue(WizardCatalogNameProperty); }
            set { SetValue(WizardCatalogNameProperty, value); }
        }
        public UIElement Column1
        {
            get { return (UIElement)GetValue(Column1Property); }
            set { SetValue(Column1Property, value); }
        }
        public UIElement Column2
        {
            get { return (UIElement)GetValue(Column2Property); }
            set { SetValue(Column2Property, value); }
        }

        #endregion
        #region Constructor
        public WizardCatalogContainerUserControl()
        {
            InitializeComponent();
        }
        #endregion


        /// <summary>
        /// Passes the inherited WizardCatalogType, so the tile's catalog type must be set for the
        /// license window to show the matching feature; WizardUndefined is passed through
        /// unchanged.
        /// </summary>
        private void btnUnlock_OnClick(object sender, RoutedEventArgs e)
        {
            BaseApp.ShowFeatureIntoLicenseWindow(WizardCatalogType);
        }

        /// <summary>
        /// The feature GUID is derived from the catalog type twice, once for LearnMore and once as
        /// an argument to SendMessageEvent alongside the "Wizards" and "Learn" strings.
        /// </summary>
        private void btnLearnMore_OnClick(object sender, RoutedEventArgs e)
        {
            BaseApp.LearnMore(BaseApp.GetFeatureGUID(WizardCatalogType));
            SenderGoogleAnalytics.SendMessageEvent("Wizards", BaseApp.GetFeatureGUID(WizardCatalogType), "Learn");
        }
    }
}
