using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace ObneVik.Utils.Converters
{
    /// <summary>
    /// Converts double ( expected range: [0 ... 100]) to bool.
    /// Returns true if angle in degrees larger than 180.
    /// <para> Used in ProgressRings </para>
    /// </summary>
    [ValueConversion(typeof(double), typeof(bool))]
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class AngleToIsLargeConverter : MarkupExtension, IValueConverter
    {
        private static AngleToIsLargeConverter _converter;

        #region Override methods
        //This method giving us singleton.
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new AngleToIsLargeConverter());
        }
        #endregion

        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value * 3.6 > 180;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            //Because this method will never be used, there is no sense to do actual implementation
            throw new NotImplementedException();
        }
        #endregion
    }
}
