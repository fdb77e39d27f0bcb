/*
 * Code-behind for the progress page: on load it picks a storyboard by wizard type, stores it on
 * the ProgressPageVM and loops it only while the operation is unfinished. Separately, the progress
 * bar takes an older application style on systems before Windows 8.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ObneVik.AdminRightsFeatures;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.WizardPages
{
    /// <summary>
    /// Interaction logic for ProgressPageView.xaml
    /// </summary>
    public partial class ProgressPageView : UserControl
    {
        public ProgressPageView()
        {
            InitializeComponent();
        }


        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // LIVE wizards get no animation and no storyboard stored.
            if (((ProgressPageVM)DataContext).CurrentWizard.WizardType == ProjectType.LIVE)
            {
                return;
            }
            // JUKEBOX wizards use the RAM storyboard; every other type falls through to the disc
            // storyboard below.
            if (((ProgressPageVM)DataContext).CurrentWizard.WizardType == ProjectType.JUKEBOX)
            {
                ((ProgressPageVM)DataContext).ramAnimated = (Storyboard)FindResource("StoryboardAnimatedRam");
                // After the operation finishes, the storyboard is still stored but never started.
                if (!((ProgressPageVM)DataContext).IsOperationFinished)
                {
                    ((ProgressPageVM)DataContext).ramAnimated.RepeatBehavior = RepeatBehavior.Forever;
                    ((ProgressPageVM)DataContext).ramAnimated.Begin();
                }
                return;
            }

            ((ProgressPageVM)DataContext).discAnimated = (Storyboard)FindResource("StoryboardAnimatedDisc");
            if (!((ProgressPageVM)DataContext).IsOperationFinished)
            {
                ((ProgressPageVM)DataContext).discAnimated.RepeatBehavior = RepeatBehavior.Forever;
                ((ProgressPageVM)DataContext).discAnimated.Begin();
            }
        }

        private void progressBar_Loaded(object sender, RoutedEventArgs e)
        {
            // On Windows 8 or later the bar keeps the style set in XAML; so does it where no resource holds the older style.
            if (!UACHelper.IsWindows8OrHigher())
            {
                this.progressBar.Style = Application.Current.TryFindResource("ProgressBarWin7") as Style;
            }
        }
    }
}
