/*
 * Shows an element only when the bound SortBy value equals the SortBy member named by the string
 * parameter. In every other case the result is Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using ObneVik.ViewModel.ImageCatalog.Base;

namespace ObneVik.Utils.Converters
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(bool), typeof(Visibility))]
    class SortByToVisibility : MarkupExtension, IValueConverter
    {
        private static SortByToVisibility _converter = null;


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A single lazily created instance is reused for every markup use.
            return _converter ?? (_converter = new SortByToVisibility());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SortBy sortBy;
            // The parameter must be a string. Enum.TryParse without ignoreCase matches names
            // case-sensitively and also accepts numeric text.
            if (value is SortBy && parameter is string && Enum.TryParse<SortBy>(parameter.ToString(), out sortBy))
            {
                return (SortBy)value == sortBy ? Visibility.Visible : Visibility.Collapsed;
            }
            // A non-SortBy value, a non-string parameter or an unknown name all yield Collapsed.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }


}
