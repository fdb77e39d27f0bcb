/*
 * Maps a bool to Visible or Collapsed. Any non-null converter parameter inverts the mapping.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;

namespace ObneVik.Utils.Converters
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(bool), typeof(Visibility))]
    class BooleanToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static BooleanToVisibilityConverter _converter = null;

        #region IValueConverter
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A single lazily created instance is shared by all markup uses.
            return _converter ?? (_converter = new BooleanToVisibilityConverter());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter's content is never read, only whether it is present. For example, true
            // with parameter "x" gives Collapsed. A value that is not a bool fails the cast and
            // throws.
            return (parameter == null ? (bool)value : !(bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion



    }
}
