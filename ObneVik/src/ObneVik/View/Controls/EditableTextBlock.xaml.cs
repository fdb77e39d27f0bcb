/*
 * Shows text that can be switched into an edit mode when editable, with handlers for the editing
 * TextBox that commit or revert the change and then move focus away. Entering edit mode saves the
 * current Text in oldText, both in the IsInEditMode setter and in a value-changed callback that is
 * attached only while the control is loaded, so Escape can restore it; Return and losing focus
 * keep the new text. Focus then goes to OwnerObject if one is set, otherwise to the control
 * itself. When IsTrimmable is true at load, trimming is switched on and IsTextTrimmed is
 * recalculated whenever the size changes, by comparing the laid-out width with the unconstrained
 * measured width.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObneVik.View.Controls
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        /// <summary>
        /// Watches IsInEditMode through the property system, so changes made by bindings or styles,
        /// which never call the CLR setter, are still seen.
        /// </summary>
        private DependencyPropertyDescriptor dpdescIsInEditModeProperty;

        public EditableTextBlock()
        {
            InitializeComponent();
            // Hides the focus rectangle that would otherwise appear when focus returns to this
            // control after an edit ends.
            FocusVisualStyle = null;

            // To notify changes in the IsInEditMode property
            dpdescIsInEditModeProperty = DependencyPropertyDescriptor.FromProperty(IsInEditModeProperty, typeof(EditableTextBlock));

            // The value-changed callback is added on load and removed on unload, so repeated load
            // and unload cycles don't stack callbacks on the descriptor.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            dpdescIsInEditModeProperty.RemoveValueChanged(this, OnIsInEditModeChanged);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            dpdescIsInEditModeProperty.AddValueChanged(this, OnIsInEditModeChanged);

            // The flag is set after the first registration, so later loads of this instance skip
            // the class handler registration and the forced trimming; handledEventsToo false means
            // SizeChanged events already marked handled are ignored.
            if (IsTrimmable && !_isTrimmableEventHandlerSet)
            {
                EventManager.RegisterClassHandler(typeof(EditableTextBlock),
                    FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnTextBlockSizeChanged),
                    handledEventsToo: false);
                _isTrimmableEventHandlerSet = true;
                TextTrimming = TextTrimming.CharacterEllipsis;

                // The handler reads only the sender, so calling it with null arguments gives
                // IsTextTrimmed a correct value before any size change occurs.
                OnTextBlockSizeChanged(this, null);
            }
        }

        // Using a DependencyProperty as the backing store for Text.

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (String), typeof (EditableTextBlock),
                new PropertyMetadata(""));

        public String Text
        {
            get { return (String) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextStyle.

        public static readonly DependencyProperty TextStyleProperty =
            DependencyProperty.Register("TextStyle", typeof (Style), typeof (EditableTextBlock),
                new PropertyMetadata());

        public Style TextStyle
        {
            get { return (Style) GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextWrapping. 

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof (TextWrapping), typeof (EditableTextBlock),
                new PropertyMetadata(TextWrapping.NoWrap));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping) GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsEditable.

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof (bool), typeof (EditableTextBlock),
                new PropertyMetadata(true));

        public bool IsEditable
        {
            get { return (bool) GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsInEditMode.

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof (bool), typeof (EditableTextBlock),
                new PropertyMetadata(false));

        /// <summary>
        /// The getter reports false whenever IsEditable is false, even if true is stored; the
        /// setter ignores writes on a non-editable control and saves Text as oldText before
        /// entering edit mode.
        /// </summary>
        public bool IsInEditMode
        {
            get { return IsEditable && (bool) GetValue(IsInEditModeProperty); }
            set
            {
                if (IsEditable)
                {
                    if (value) oldText = Text;
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }

        private string oldText;

        /// <summary>
        /// Covers edit mode being switched on by a binding or style, where the CLR setter is
        /// bypassed; when the setter was used, oldText is simply captured again from the same Text.
        /// </summary>
        public void OnIsInEditModeChanged(object obj, EventArgs e)
        {
            if (IsEditable && IsInEditMode)
                oldText = Text;
        }

        // Using a DependencyProperty as the backing store for OwnerObject.

        public static readonly DependencyProperty OwnerObjectProperty =
            DependencyProperty.Register("OwnerObject", typeof (FrameworkElement), typeof (EditableTextBlock));

        public FrameworkElement OwnerObject
        {
            get { return (FrameworkElement) GetValue(OwnerObjectProperty); }
            set { SetValue(OwnerObjectProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextFormat.

        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof (string), typeof (EditableTextBlock),
                new PropertyMetadata("{0}"));

        public string TextFormat
        {
            get { return (string) GetValue(TextFormatProperty); }
            set
            {
                // An empty format is normalised to "{0}", so FormattedText then shows Text
                // unchanged; values set through bindings bypass this check.
                if (value == "")
                    value = "{0}";

                SetValue(TextFormatProperty, value);
            }
        }

        public string FormattedText
        {
            // For example, TextFormat "Name: {0}" with Text "abc" gives "Name: abc".
            get { return string.Format(TextFormat, Text); }
        }

        /// <summary>
        /// When the editing TextBox appears it is made focusable, takes focus and selects all its
        /// text, so the first keystroke replaces the old value.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Focusable = true;
            var textBox = sender as TextBox;
            textBox.Focus();
            textBox.SelectAll();
        }

        /// <summary>
        /// Leaving the TextBox ends edit mode without restoring oldText, so whatever was typed is
        /// kept; Focusable is cleared so the TextBox cannot take focus back.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            IsInEditMode = false;
            textBox.Focusable = false;
            if (OwnerObject != null)
            {
                OwnerObject.Focus();
                Keyboard.Focus(OwnerObject);
            }
            else
            {
                Focus();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the edit and marks the key handled so it travels no further.
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;
                if (OwnerObject != null)
                    OwnerObject.Focus();
                else
                    Focus();
            }
            else if (e.Key == Key.Escape)
            {
                // Escape restores the saved text before leaving edit mode; unlike Return, the key
                // is not marked handled, so it keeps routing.
                Text = oldText;
                IsInEditMode = false;
                if (OwnerObject != null)
                    OwnerObject.Focus();
                else
                    Focus();
            }
        }

        // Using a DependencyProperty as the backing store for IsTrimmable.

        public static readonly DependencyProperty IsTrimmableProperty =
            DependencyProperty.Register("IsTrimmable", typeof (bool), typeof (EditableTextBlock),
                new PropertyMetadata(false));

        public bool IsTrimmable
        {
            get { return (bool) GetValue(IsTrimmableProperty); }
            set { SetValue(IsTrimmableProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextTrimming.

        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof (TextTrimming), typeof (EditableTextBlock),
                new PropertyMetadata(TextTrimming.None));

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming) GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }


        // Using a DependencyProperty as the backing store for IsTextTrimmed.

        public static readonly DependencyProperty IsTextTrimmedProperty =
            DependencyProperty.Register("IsTextTrimmed", typeof (bool), typeof (EditableTextBlock),
                new PropertyMetadata(false));

        public bool IsTextTrimmed
        {
            get { return (bool) GetValue(IsTextTrimmedProperty); }
            set { SetValue(IsTextTrimmedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsTextBold.

        public static readonly DependencyProperty IsTextBoldProperty =
            DependencyProperty.Register("IsTextBold", typeof (bool), typeof (EditableTextBlock),
                new PropertyMetadata(false));

        public bool IsTextBold
        {
            get { return (bool) GetValue(IsTextBoldProperty); }
            set { SetValue(IsTextBoldProperty, value); }
        }

        /// <summary>
        /// Set once the SizeChanged class handler has been registered from this instance.
        /// </summary>
        private bool _isTrimmableEventHandlerSet;

        /// <summary>
        /// Stores the current laid-out width, then measures with unlimited space to get the width
        /// the full content wants; for example an ActualWidth of 80 and a desired width of 120
        /// gives true.
        /// </summary>
        private static bool CalculateIsTextTrimmed(FrameworkElement textBlock)
        {
            var actualWidth = textBlock.ActualWidth;

            textBlock.Measure(new Size(Double.MaxValue, Double.MaxValue));
            var desiredWidth = textBlock.DesiredSize.Width;

            return actualWidth < desiredWidth;
        }

        /// <summary>
        /// Static so it can serve as a class handler; senders that are not EditableTextBlock are
        /// ignored, and the event arguments are never read.
        /// </summary>
        public static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            EditableTextBlock textBlock = sender as EditableTextBlock;
            if (textBlock == null) return;
            textBlock.IsTextTrimmed = CalculateIsTextTrimmed(textBlock);
        }

        /// <summary>
        /// Marks mouse moves inside the edit box handled so ancestors do not react to them while
        /// text is being selected.
        /// </summary>
        private void EditTextBox_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Marks mouse presses inside the edit box handled so they stop here instead of reaching
        /// ancestors.
        /// </summary>
        private void EditTextBox_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
