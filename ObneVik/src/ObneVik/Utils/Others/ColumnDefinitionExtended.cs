/*
 * A grid column that can be hidden through a boolean while keeping its configured width. Changing
 * Visible forces the width to be coerced again. While hidden, coercion returns a zero width;
 * otherwise it returns the stored width. Setting Visible back to true therefore restores the
 * earlier width.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.Utils.Others
{
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        public static DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnDefinitionExtended), new PropertyMetadata(true, OnVisibleChanged));
        static ColumnDefinitionExtended()
        {
            // For this type only, the default width becomes 1* and CoerceWidth is attached, so
            // every width read passes through the visibility check.
            ColumnDefinition.WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }

        public static bool GetVisible(DependencyObject obj)
        {
            return (bool)(obj.GetValue(VisibleProperty));
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Coercion does not re-run on its own when Visible changes, so it is requested here.
            obj.CoerceValue(ColumnDefinition.WidthProperty);
        }

        private static object CoerceWidth(DependencyObject obj, object nValue)
        {
            // GridLength(0) is zero pixels. The stored width is kept underneath and comes back
            // once the column is visible again.
            if (!((ColumnDefinitionExtended)obj).Visible) return new GridLength(0);
            return nValue;
        }
    }
}
