using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using static ObneVik.DTLiteUltraBaseApp;

namespace ObneVik.Utils.Converters
{
  /// <summary>
  /// Converts View enum to the visibility flag ( Visibility.Visible or Visibility.Collapsed).
  /// The first value in this pair should be applied if converter parameter equals the View parameter of the converter.
  /// This converter is used in ICDetails view menu commands.
  /// </summary>
  [ValueConversion(typeof(bool), typeof(Visibility))]
  [MarkupExtensionReturnType(typeof(IValueConverter))]
  internal class ICViewModeCheckmarkVisibilityConverter : MarkupExtension, IValueConverter
  {
    private static ICViewModeCheckmarkVisibilityConverter _converter;

    #region Override methods
    //This method giving us singleton.
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return _converter ?? (_converter = new ICViewModeCheckmarkVisibilityConverter());
    }
    #endregion
    #region IValueConverter implementation
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is DTLiteUltraBaseApp.ICView && parameter is string)
      {
        ICView currentView;

        if (Enum.TryParse(parameter.ToString(), out currentView))
        {
          return ((ICView)value) == currentView ? Visibility.Visible : Visibility.Collapsed;
        }
      }

      return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      //Because this method will never be used, there is no sense to do actual implementation
      throw new NotImplementedException();
    }

    #endregion
  }
}
