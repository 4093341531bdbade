/*
 * Builds a data template that shows a centered, translated "NoOrderNotes" message inside a padded
 * grid. The label's style comes from FindStyle, which checks the page's resources first and then
 * the application's.
 */
#region

using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Alvevo.Arclight.Base.UI.Pages;

[MvxContentPagePresentation(MvxModalPresentationStyle.FullScreen, true)]
public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
{
    private DataTemplate CreateNoOrderNotesTemplate()
    {
        // The factory runs each time the template is instantiated, so every use gets its own new
        // Label and Grid.
        return new DataTemplate(() =>
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("LabelMain"),
                Text = (string)new TranslateExtension { Text = "NoOrderNotes" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.Center
            };

            var grid = new Grid
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                TranslationY = -5,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(label);

            return grid;
        });
    }

    private Style FindStyle(string key)
    {
        // Page resources win over application resources. A key that exists but isn't a Style
        // yields null through the as-cast instead of falling through to the application lookup.
        if (Resources != null && Resources.TryGetValue(key, out var pageResource))
            return pageResource as Style;

        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
            return appResource as Style;

        // Reached when neither dictionary has the key, so the label keeps a null Style.
        return null;
    }
}
