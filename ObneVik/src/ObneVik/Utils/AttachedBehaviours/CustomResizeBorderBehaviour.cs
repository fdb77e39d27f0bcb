/*
 * Declares an attached bool AllowResize, false by default, with standard accessors for use in
 * XAML. No change callback is registered, so setting it only stores a value that readers can
 * query.
 */
using System.Windows;

namespace ObneVik.Utils.AttachedBehaviours
{
    public static class CustomResizeBorderBehaviour
    {
        public static readonly DependencyProperty AllowResizeProperty = DependencyProperty.RegisterAttached("AllowResize", typeof(bool), typeof(CustomResizeBorderBehaviour), new PropertyMetadata(false));

        public static void SetAllowResize(DependencyObject element, bool value)
        {
            element.SetValue(AllowResizeProperty, value);
        }

        public static bool GetAllowResize(DependencyObject element)
        {
            return(bool)element.GetValue(AllowResizeProperty);
        }
    }
}
