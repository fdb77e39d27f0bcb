using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using ObneVik.DT10FirstRunGuide.Pages;

// In ObneVik.MainWindow, where the main window names it: there the simple name would otherwise bind to the namespace
// ObneVik.DT10FirstRunGuide that holds the guide's parts.
namespace ObneVik.MainWindow
{
    /// <summary>
    /// The guide over the main window at the first start: the tutorial pages in a carousel. The arrow keys turn the
    /// pages; Enter, Escape or the finish button end it, and Config\ApplicationFirstRun is cleared so it does not return.
    /// </summary>
    public partial class DT10FirstRunGuide : UserControl
    {
        public delegate void FinishedHandler();

        public event FinishedHandler OnFinished;

        public DT10FirstRunGuide()
        {
            InitializeComponent();
            FinishButton.Content = DTLocalization.GetString(DTLocalization.msgID.Finish);
            GuideCarousel.CarouselItems = new ObservableCollection<FrameworkElement> { new TutorialPageCatch() };
        }

        public void DT10FirstRunGuide_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right && GuideCarousel.CurrentItemIndex < GuideCarousel.CarouselItems.Count - 1)
            {
                GuideCarousel.CurrentItemIndex++;
            }
            else if (e.Key == Key.Left && GuideCarousel.CurrentItemIndex > 0)
            {
                GuideCarousel.CurrentItemIndex--;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                Finish();
            }
        }

        private void FinishButton_OnClick(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        private void Finish()
        {
            RegistryHelper.SetValue("Config", "ApplicationFirstRun", false);
            OnFinished?.Invoke();
        }
    }
}
