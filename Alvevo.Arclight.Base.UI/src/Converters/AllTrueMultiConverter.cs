/*
 * Reduces a multi-binding's values to one bool that is true only when every value is a boxed true;
 * ConvertBack sends true back to all sources.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array, or a target such as string that cannot hold a bool, gives false.
            if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
            {
                return false;
            }

            // An empty array yields true; [true, true] gives true, while [true, null] stops at the
            // null and gives false.
            foreach (object value in values)
            {
                bool boolValue;
                if(value is bool)
                {
                    boolValue = (bool)value;
                }
                else
                {
                    return false;
                }

                if(!boolValue)
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // A false value, or any target type unable to take a bool, yields null.
            if(value is bool boolValue && !targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            {
                return boolValue ? targetTypes.Select(t => (object)true).ToArray() : null;
            }

            return null;
        }
    }
}
