using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Looks up a colour of the app's resource dictionaries (Colors.xaml) by key, so the colour
    /// converters follow the theme.
    /// </summary>
    static class ResourceColor
    {
        public static Color Get(string key)
        {
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color
                ? color
                : Color.Default;
        }
    }
}
