/*
 * Builds a new list with each string upper-cased and null entries kept as null; the source list is
 * left as it is.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Converts list of strings to uppercase.
    /// </summary>
    public class IListUppercaseConverter : BaseValueConverter<IList<string>, IList<string>>
    {
        protected override IList<string> Convert(IList<string> value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // ToUpper() follows the current culture, so casing can vary with the device locale.
            return value.Select(s => s?.ToUpper()).ToList();
        }
    }
}
