using System.Globalization;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Shows a settings-menu group key in the current language: the key is looked up in
    /// AppResource, and a key without a resource is shown as it is.
    /// </summary>
    public class SettingsMenuTranslateConverter : BaseValueConverter<string, string>
    {
        protected override string Convert(string value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return AppResource.ResourceManager.GetString(value, AppResource.Culture) ?? value;
        }
    }
}
