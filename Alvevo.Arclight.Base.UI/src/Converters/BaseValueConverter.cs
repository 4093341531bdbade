using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Useful base class for converters which need to check for null values.
    /// </summary>
    /// <typeparam name="TFrom">
    /// Type the binding system with supply in the Convert
    /// functions. In the the ConvertBack function this is the
    /// type we need to convert back from.
    /// </typeparam>
    /// <typeparam name="TTo">
    /// Type the Convert function should return. In the ConvertBack
    /// function this is the type we need to convert back to.
    /// </typeparam>
    public abstract class BaseValueConverter<TFrom, TTo> : IValueConverter
    {
        /// <summary>
        /// A null value returns default(TTo) without calling the override, so overrides never see
        /// null here. For a reference TTo that is null; for bool it is false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return default(TTo);
                }

                // A failed cast, or an exception from the override, is written to Trace and
                // returns null, so a wrong value type does not throw into the binding.
                return Convert((TFrom)value, targetType, parameter, culture);
            }
            catch (Exception e)
            {
                Trace.WriteLine(
                    string.Format(
                        "Converter {0} failed to Convert from {1} to {2} with Exception: {3}",
                        GetType().Name,
                        typeof(TFrom),
                        typeof(TTo),
                        e));
                return null;
            }
        }

        /// <summary>
        /// Subclasses override only the directions they support. A direction left unoverridden
        /// throws, and the wrapper turns that into null.
        /// </summary>
        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unlike Convert, null is not special-cased here. It reaches the override for a
                // reference TTo, but for a value-type TTo the cast throws and null is returned.
                return ConvertBack((TTo)value, targetType, parameter, culture);
            }
            catch (Exception e)
            {
                Trace.WriteLine(
                    string.Format(
                        "Converter {0} failed to ConvertBack from {1} to {2} with Exception: {3}",
                        GetType().Name,
                        typeof(TTo),
                        typeof(TFrom),
                        e));
                return null;
            }
        }

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
