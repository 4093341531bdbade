/*
 * Turns a machine-style string into title-cased words with Humanizer; for example, "some_value"
 * becomes "Some Value".
 */
using System;
using System.Globalization;
using Humanizer;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class PrettySlugConverter : BaseValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.Humanize(LetterCasing.Title);
        }
    }
}
