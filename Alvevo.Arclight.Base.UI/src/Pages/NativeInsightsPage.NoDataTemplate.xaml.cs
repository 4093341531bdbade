/*
 * Builds the template shown when there is no data: a 300-unit-high vertical stack holding an
 * EmptySearchView above a 20-point translated "NoDataFound" label. FindStyle resolves the label's
 * "LabelMain" style by key.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.ThemeThumbs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
    {
        private DataTemplate CreateNoDataTemplate()
        {
            // The factory runs each time the template is instantiated, so each use gets its own
            // new views.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    HeightRequest = 300d,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                layout.Children.Add(new EmptySearchView());

                var label = new Label
                {
                    FontSize = 20d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = FindStyle("LabelMain"),
                    Text = (string)new TranslateExtension { Text = "NoDataFound" }.ProvideValue(null),
                    VerticalOptions = LayoutOptions.Start
                };
                layout.Children.Add(label);

                return layout;
            });
        }

        /// <summary>
        /// Returns null when neither dictionary has the key, or when the value found is not a
        /// Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            // Page-level resources are searched first, so a page entry overrides an application
            // entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }
    }
}
