/*
 * A carousel selector button that stores the position of its element. Carousel sets
 * AssociatedIndex when it creates each button and reads it back in the click handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObneVik.DT10FirstRunGuide
{
    /// <summary>
    /// Interaction logic for CarouselButton.xaml
    /// </summary>
    public partial class CarouselButton : Button
    {
        /// <summary>
        /// A dependency property that defaults to 0, so it can also be set or bound from XAML.
        /// </summary>
        public static readonly DependencyProperty AssociatedIndexProperty =
            DependencyProperty.Register("AssociatedIndex", typeof(int), typeof(CarouselButton)
            , new PropertyMetadata(0));

        public int AssociatedIndex
        {
            get { return (int) GetValue(AssociatedIndexProperty); }
            set { SetValue(AssociatedIndexProperty, value); }
        }

        public CarouselButton()
        {
            InitializeComponent();
        }

    }
}
