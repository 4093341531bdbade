using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// True underlines the text, false leaves it plain (SupplierHomePageSegmentView's resources name it).
    /// </summary>
    public class BoolToUnderlineTextDecorationConverter : BaseValueConverter<bool, TextDecorations>
    {
        protected override TextDecorations Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? TextDecorations.Underline : TextDecorations.None;
        }
    }
}
