/*
 * A markup-extension value converter that maps an ICView value to an items-panel resource from the
 * application resources. Three view modes each have a resource key. Any other view value, or any
 * input that is not an ICView, yields null. The converter only works one way: ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using static ObneVik.DTLiteUltraBaseApp;

namespace ObneVik.Utils.Converters
{
  [MarkupExtensionReturnType(typeof(IValueConverter))]
  internal class ICDetailsItemPanelConvertor : MarkupExtension, IValueConverter
  {
    /// <summary>
    /// One shared instance, created by the first ProvideValue call and returned to every later XAML
    /// use.
    /// </summary>
    private static ICDetailsItemPanelConvertor _converter;

    #region Override methods
    //This method giving us singleton.
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return _converter ?? (_converter = new ICDetailsItemPanelConvertor());
    }
    #endregion
    #region IValueConverter implementation
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is ICView)
      {
        if (((ICView) value) == ICView.DetailedListView)
        {
            // TryFindResource returns null instead of throwing when the key is absent, so a
            // missing resource leaves the binding with null.
            return Application.Current.TryFindResource("ItemsPanelDefault");
        }

        if (((ICView) value) == ICView.DetailedMediumIcons)
        {
            return Application.Current.TryFindResource("ItemsPanelMediumIcons");
        }

        if (((ICView) value) == ICView.DetailedSmallIcons)
        {
            return Application.Current.TryFindResource("ItemsPanelSmallIcons");
        }
      }

      // Reached for non-ICView input and for any ICView other than the three handled modes.
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      //Because this method will never be used, there is no sense to do actual implementation
      throw new NotImplementedException();
    }
    #endregion
  }
}
