/*
 * Builds a bordered icon view as a template object, with styles looked up by key from the nearest
 * resource dictionary up the element tree or from the application.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable CS1591
#pragma warning disable XFS1600
namespace Alvevo.Arclight.Base.UI.Views.Templates {
    public partial class CustomerOverviewDetailsView : ContentView {
        /// <summary>
        /// Each call creates a new border and label. The label is fixed at 40 by 40 units. A
        /// missing style key makes the cast yield null.
        /// </summary>
        private object LoadDataTemplate () {
            var Border = new SfBorder () {HorizontalOptions = LayoutOptions.FillAndExpand};
            Border.Style = (Style)FindResource ("SFBorderImage");
            Border.VerticalOptions = LayoutOptions.Start;
            var Icon = new Label () {HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 40d, WidthRequest = 40d};
            Icon.Style = (Style)FindResource ("IconFontArclight");
            Icon.Text = "\uE810";
            Icon.FontSize = 24d;
            Border.Content = Icon;
            return Border;
        }

        private object FindResource (string key) {
            // Climbs the Parent chain from this view, so a nearer dictionary wins over an outer
            // one.
            for (Element element = this; element != null; element = element.Parent) {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue (key, out var value))
                    return value;
            }
            var application = Application.Current;
            if (application?.Resources != null && application.Resources.TryGetValue (key, out var appValue))
                return appValue;
            // Reached when no dictionary holds the key.
            return null;
        }
    }
}
#pragma warning restore CS1591
#pragma warning restore XFS1600
