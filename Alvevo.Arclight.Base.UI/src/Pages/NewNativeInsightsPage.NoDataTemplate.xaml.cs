/*
 * Builds the placeholder shown when the insights page has no data: an empty-search graphic above a
 * translated "NoDataFound" label. The label's style is found by key in page resources, then
 * application resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.ThemeThumbs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NewNativeInsightsPage : BaseContentPage<NewNativeInsightsViewModel>
    {
        /// <summary>
        /// Each read returns a new DataTemplate, and each instantiation calls CreateNoDataView, so
        /// every use gets its own view tree.
        /// </summary>
        private DataTemplate NoDataTemplate => new DataTemplate(CreateNoDataView);

        private View CreateNoDataView()
        {
            var layout = new StackLayout
            {
                HeightRequest = 300d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            layout.Children.Add(new EmptySearchView());

            layout.Children.Add(new Label
            {
                FontSize = 20d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = FindStyle("LabelMain"),
                Text = (string)new TranslateExtension { Text = "NoDataFound" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.Start
            });

            return layout;
        }

        private Style FindStyle(string key)
        {
            // Page resources win over same-keyed application ones; a non-Style value yields null
            // through the as cast without trying the application.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var pageValue))
                return pageValue as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as Style;

            // Null leaves the label's Style unset.
            return null;
        }
    }
}
