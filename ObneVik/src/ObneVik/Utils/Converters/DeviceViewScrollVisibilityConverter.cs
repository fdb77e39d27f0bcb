/*
 * Decides whether a scroll element is shown from two doubles, value and width, with an optional
 * "left" or "right" mode. The element is visible only when value is positive. In "left" mode it is
 * also hidden when width is 0. In "right" mode it is also hidden when width equals value. All
 * conversions are serialized on one shared public lock object.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ObneVik.Utils.Converters
{
    class DeviceViewScrollVisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Public and static, so any code taking this lock is ordered with conversions across all
        /// instances.
        /// </summary>
        public static object scrollLock = new object();

        private static DeviceViewScrollVisibilityConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new DeviceViewScrollVisibilityConverter();
            }

            return _converter;
        }

        /// <summary>
        /// Always pair value with width, pair parameter with mode
        /// </summary>
        public object Convert(object[] values,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            lock (scrollLock)
            {
                // Both entries must be boxed doubles; any other type throws on cast.
                double value = (double)values[0];
                double width = (double)values[1];

                if (parameter != null)
                {
                    // "left" and any unrecognized mode compare width against 0.
                    double nullEquivalent = 0;
                    // Lower-casing makes the mode match regardless of case, such as "Right".
                    string param = parameter.ToString().ToLower();
                    switch (param)
                    {
                        case "left": { break; }
                        // In "right" mode the width is compared with value itself.
                        case "right": { nullEquivalent = value; break; }
                    }

                    // For example, value 300 in "right" mode is Collapsed when width is 300 and
                    // Visible when width is 120. The comparison is exact double equality.
                    if (value > 0 && width == nullEquivalent)
                    {
                        return Visibility.Collapsed;
                    }
                }

                // Without a parameter, or when the mode check did not hide it, a positive value
                // shows the element, and zero or a negative value hides it.
                if (value > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public object[] ConvertBack(object values, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
