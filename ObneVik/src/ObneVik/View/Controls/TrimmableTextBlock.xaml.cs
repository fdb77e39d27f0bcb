/*
 * Wraps a text display and keeps IsTextTrimmed reporting whether the text needs more width than
 * the control was actually given. A class-level SizeChanged handler is registered from the
 * constructor. Whenever an instance's size changes, the handler measures the control with
 * unlimited room and compares the width it asks for with the laid-out ActualWidth. The remaining
 * dependency properties (text, wrapping, decorations, style, boldness and the tooltip switch)
 * carry display settings. IsTextTrimmed stays false until the first size change.
 */
using System.Windows;
using System.Windows.Controls;


namespace ObneVik.View.Controls
{
    /// <summary>
    /// TextBlock, вычисляет обрезалось ли содержимое вследствие ограничения максимальной ширины 
    /// </summary>
    public partial class TrimmableTextBlock
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TrimmableTextBlock), new PropertyMetadata(""));

        public static readonly DependencyProperty IsShowTooltipOnIsTrimmedProperty =
            DependencyProperty.Register("IsShowTooltipOnIsTrimmed", typeof(bool), typeof(TrimmableTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty IsTextBoldProperty =
            DependencyProperty.Register("IsTextBold", typeof(bool), typeof(TrimmableTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TrimmableTextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TrimmableTextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty TextStyleProperty =
           DependencyProperty.Register("TextStyle", typeof(Style), typeof(TrimmableTextBlock));

        public static readonly DependencyProperty IsTextTrimmedProperty =
            DependencyProperty.Register("IsTextTrimmed", typeof(bool), typeof(TrimmableTextBlock), new PropertyMetadata(false));


        static TrimmableTextBlock()
        {
            // RegisterClassHandler attaches the handler to the type rather than to this instance,
            // so it runs for every TrimmableTextBlock; the final false means events already marked
            // handled are not passed to it.
            EventManager.RegisterClassHandler(typeof(TrimmableTextBlock), SizeChangedEvent,
                                             new SizeChangedEventHandler(OnTextBlockSizeChanged), false);
        }

        public TrimmableTextBlock()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsShowTooltipOnIsTrimmed
        {
            get { return (bool)GetValue(IsShowTooltipOnIsTrimmedProperty); }
            set { SetValue(IsShowTooltipOnIsTrimmedProperty, value); }
        }

        public bool IsTextBold
        {
            get { return (bool)GetValue(IsTextBoldProperty); }
            set { SetValue(IsTextBoldProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        public bool IsTextTrimmed
        {
            get { return (bool)GetValue(IsTextTrimmedProperty); }
            set { SetValue(IsTextTrimmedProperty, value); }
        }


        /// <summary>
        /// ActualWidth is read before Measure because it is the width that layout actually granted.
        /// Measure with double.MaxValue on both axes then puts the width the control asks for with
        /// unlimited room into DesiredSize. For example, an ActualWidth of 120 against a desired
        /// width of 180 returns true, while 180 against 180 returns false because the comparison is
        /// strict.
        /// </summary>
        private static bool CalculateIsTextTrimmed(TrimmableTextBlock textBlock)
        {
            var parentWidth = textBlock.ActualWidth;
            textBlock.Measure(new Size(double.MaxValue, double.MaxValue));
            var contentWidth = textBlock.DesiredSize.Width;
            return parentWidth < contentWidth;
        }

        public static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The handler is static and shared by all instances, so the sender identifies which
            // control resized; any sender that is not a TrimmableTextBlock is ignored.
            var textBlock = sender as TrimmableTextBlock;
            if (textBlock == null)
            {
                return;
            }

            textBlock.IsTextTrimmed = CalculateIsTextTrimmed(textBlock);
            // Marks the event handled after recalculating, so later handlers that skip handled
            // events do not receive it.
            e.Handled = true;
        }
    }
}
