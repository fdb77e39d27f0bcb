/*
 * Shows trial feature offers whose vertical spacing depends on how many there are. Its button
 * raises OnFinished for the host, and pressing the left mouse button drags the main window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObneVik.View.SecondaryWindows
{
    public partial class HardOffersPage : UserControl
    {
        private HardOffersPageVM _viewModel;
        public delegate void OnFinishedHandler();
        public HardOffersPage(ObservableCollection<HardOffer> listTrialHardOffers)
        {
            InitializeComponent();

            // Maximum rows count = 6, every cell have margin 5, that is why
            int margin = 5;

            // For trial offers set margin between them if rows count <= 5
            if (listTrialHardOffers.Count <= 5)
            {
                // Fewer offers get more space: 3 offers give (6 − 3) × 5 = 15, 5 give 5, and 6 or
                // more keep the default 5. The margin is written before DataContext is set,
                // because HardOffer.margin raises no change notification.
                margin = (6 - listTrialHardOffers.Count) * 5;
            }

            foreach (HardOffer trialHardOffer in listTrialHardOffers)
            {
                trialHardOffer.margin = margin;
            }

            _viewModel = new HardOffersPageVM();            
            _viewModel.HardOffers = listTrialHardOffers;

            DataContext = _viewModel;        
        }

        public event OnFinishedHandler OnFinished;

        public void FireOnFinished()
        {
            // With no subscriber, clicking the button does nothing.
            if (OnFinished != null)
            {
                OnFinished();
            }
        }


        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            FireOnFinished();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove requires the left button to be down, which the check above ensures.
                DTLiteUltraBaseApp.m_MainWnd.DragMove();
            }
        }
    }
}
