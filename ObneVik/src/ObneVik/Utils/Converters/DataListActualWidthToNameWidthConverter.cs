/*
 * Computes the width left for a name column: the tree list's actual width minus the actual width
 * of its second column. The two bound values may arrive in either order. On any failure the result
 * is 500.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using ObneVik.View.Controls;

namespace ObneVik.Utils.Converters
{
    [ValueConversion(typeof(Double), typeof(Double))]
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    public class DataListActualWidthToNameWidthConverter : MarkupExtension, IMultiValueConverter
    {
        private static DataListActualWidthToNameWidthConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // One instance is created lazily and shared by every XAML use.
            return _converter ?? (_converter = new DataListActualWidthToNameWidthConverter());
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Whichever value is a double is taken as the width. The other value must be the
                // TreeListView.
                double listActualWidth = (double)(values[0] is double ? values[0] : values[1]);
                GridViewColumnCollection gc = ((TreeListView)(values[0] is TreeListView ? values[0] : values[1])).Columns;
                // For example, a list 800 wide whose second column is 200 wide gives 600.
                return listActualWidth - gc[1].ActualWidth;
            }
            catch (Exception)
            {

            }
            // Reached when a cast fails, when fewer than two values or columns exist, or when
            // another error is swallowed above.
            return 500;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }
}
