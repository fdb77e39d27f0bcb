/*
 * Shows a shield image inside a button only while a bool dependency property is true. The property
 * defaults to false, and its change callback shows or collapses the named image, so the button
 * looks plain until a binding or setter turns the flag on.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
    //===============================================================
    /// <summary>
    /// A UAC button Created for DT UI WPF project.
    /// ShortDescription: Displays a UAC shield icon (when needed) over a button.
	/// EN: UAC.Button
	/// RU: UAC.Кнопка
    /// </summary>
    //===============================================================
    public partial class UacButton : Button
    {
        public static readonly DependencyProperty UacRequiredProperty =
            DependencyProperty.Register("UacRequired", typeof(bool), typeof(UacButton),
                new UIPropertyMetadata(false, UacRequiredChanged));

        public bool UacRequired
        {
            get { return (bool)GetValue(UacRequiredProperty); }
            set { SetValue(UacRequiredProperty, value); }
        }

        /// <summary>
        /// Reads the property back through the instance rather than from the event args; both hold
        /// the new value here.
        /// </summary>
        private static void UacRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UacButton owner = (UacButton)d;
            owner.UacShield.Visibility = owner.UacRequired ? Visibility.Visible : Visibility.Collapsed;
        }

        public UacButton()
        {
            InitializeComponent();

            // The callback fires only on a change, so the default false never reaches it and the
            // shield must be collapsed by hand here.
            UacShield.Visibility = Visibility.Collapsed;
            
        }
    }
}
