/*
 * A multi-binding form of the sort-order check. It takes the current SortBy and the name to
 * compare it with from two bound values that may arrive in either order. The element is Visible
 * only when the parsed name equals the current order. At least two values are required, since
 * values[1] is always read.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using ObneVik.ViewModel.ImageCatalog.Base;

namespace ObneVik.Utils.Converters
{
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class SortByToVisibilityMultiConverter : MarkupExtension, IMultiValueConverter
    {
        private static SortByToVisibilityMultiConverter _converter = null;


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new SortByToVisibilityMultiConverter());
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts as Collapsed, so every unmatched path needs no separate return.
            Visibility result = Visibility.Collapsed;
            SortBy? sortCurrent = null;
            SortBy sortForCompare;
            var param = "";
            // When values[0] is the SortBy, the name is taken from values[1].
            if (values[0] is SortBy)
            {
                sortCurrent = (SortBy)values[0];
                if (values[1] is string)
                    param = (string)values[1];
            }
            else if (values[1] is SortBy)
            {
                // The reversed order: the SortBy is in values[1] and the name in values[0].
                sortCurrent = (SortBy)values[1];
                if (values[0] is string)
                    param = (string)values[0];
            }   
            // If neither value is a SortBy, or the name is missing and param stays empty, TryParse
            // fails or sortCurrent is null, and the result stays Collapsed.
            if (sortCurrent != null && Enum.TryParse<SortBy>(param, out sortForCompare))
            {
                // The nullable is compared through its value, and both sides must name the same
                // member.
                if (sortCurrent == sortForCompare)
                    result = Visibility.Visible;                
            }
            return result;            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }


}
