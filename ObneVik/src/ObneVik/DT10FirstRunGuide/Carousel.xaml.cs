/*
 * A user control that shows a row of selector buttons, one for each element in CarouselItems, and
 * tracks which element is current. Assigning a new collection rebuilds the buttons and resets the
 * selection to the first element. Clicking a button sets CurrentItemIndex. The index setter raises
 * PropertyChanged for both the index and CurrentItem, and then raises OnOnCurrentItemIndexChanged
 * with the new index.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ObneVik.Annotations;

namespace ObneVik.DT10FirstRunGuide
{
    /// <summary>
    /// Interaction logic for Carousel.xaml
    /// </summary>
    public partial class Carousel : UserControl, INotifyPropertyChanged
    {
        public delegate void OnCurrentItemIndexChangedHandler(int newIndex);
        /// <summary>
        /// Raised after the PropertyChanged notifications for an index change, and carries the new
        /// index.
        /// </summary>
        public event OnCurrentItemIndexChangedHandler OnOnCurrentItemIndexChanged;

        private ObservableCollection<FrameworkElement> _carouselItems;

        public ObservableCollection<FrameworkElement> CarouselItems
        {
            get { return _carouselItems; }
            set
            {
                // The check compares references only, so adding to or removing from the current
                // collection does not rebuild the buttons; only assigning a different collection
                // does.
                if (_carouselItems == value) return;

                _carouselItems = value;
                OnPropertyChanged("CarouselItems");
                InitCarousel();
            }
        }

        public FrameworkElement CurrentItem
        {
            // Returns null while the index is still -1, that is, before any collection has been
            // assigned.
            get { return CurrentItemIndex < 0 ? null : CarouselItems[CurrentItemIndex]; }
        }

        private int _currentItemIndex = -1;

        public int CurrentItemIndex
        {
            get { return _currentItemIndex; }
            set
            {
                if (_currentItemIndex == value) return;

                _currentItemIndex = value;
                OnPropertyChanged("CurrentItemIndex");
                OnPropertyChanged("CurrentItem");
                // Raised last, so handlers of this event already see the updated CurrentItem.
                FireOnCurrentItemIndexChanged(_currentItemIndex);
            }
        }

        public Carousel()
        {
            InitializeComponent();
            // Setting the control as its own DataContext lets the XAML bind directly to
            // CarouselItems and CurrentItem.
            DataContext = this;
        }

        private void InitCarousel()
        {
            
            CarouselControl.Children.Clear();
            for (int i = 0; i < CarouselItems.Count; i++)
            {
                CarouselButton carouselButton = new CarouselButton();
                carouselButton.AssociatedIndex = i;
                // The handler reads the index from the clicked button instead of capturing i. A
                // for loop shares one i across all iterations, so with three items every button
                // would otherwise select index 3.
                carouselButton.Click += (sender, args) => {CurrentItemIndex = ((CarouselButton) sender).AssociatedIndex; };
                // The selector buttons never take keyboard focus.
                carouselButton.Focusable = false;
                CarouselControl.Children.Add(carouselButton);
            }

            //by default display first element.
            _currentItemIndex = -1;
            // The field was forced to -1 without going through the setter, so this assignment
            // always passes the equality guard. Listeners are notified of index 0 even when the
            // index was already 0 before the rebuild.
            CurrentItemIndex = 0;
        }

        public void FireOnCurrentItemIndexChanged(int newIndex)
        {
            if (OnOnCurrentItemIndexChanged != null)
            {
                OnOnCurrentItemIndexChanged(newIndex);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
