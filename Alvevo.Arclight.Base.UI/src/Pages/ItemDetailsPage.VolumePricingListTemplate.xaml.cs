/*
 * Builds a data template for one volume pricing list entry: a title bound to the entry's Name,
 * above a rounded border behind a wrapping flex layout that lists its VolumePricing collection.
 * Styles come from the page's resources, or else from the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        private DataTemplate CreateVolumePricingListTemplate()
        {
            // The factory runs for each realized entry, so every entry gets its own controls, and
            // bindings resolve against that entry's BindingContext.
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Start
                };

                var nameLabel = new Label
                {
                    Style = GetStyleResource("LabelInputTitle")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(VolumePricingListItemViewModel.Name));
                container.Children.Add(nameLabel);

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start
                };

                var border = new SfBorder
                {
                    Style = GetStyleResource("SFBorderInputField"),
                    CornerRadius = new Thickness(8)
                };
                // The border goes in first and shares the grid's single cell with the flex layout,
                // so it draws beneath as a frame.
                grid.Children.Add(border);

                var pricingLayout = new FlexLayout
                {
                    Padding = new Thickness(8, 8),
                    JustifyContent = FlexJustify.Start,
                    Wrap = FlexWrap.Wrap
                };
                pricingLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(VolumePricingListItemViewModel.VolumePricing));
                // This call sits inside the factory, so each entry builds its own inner template.
                BindableLayout.SetItemTemplate(pricingLayout, CreateVolumePricingItemTemplate());
                grid.Children.Add(pricingLayout);

                container.Children.Add(grid);
                return container;
            });
        }

        private Style GetStyleResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // This cast throws if the resource under this key is not a Style.
                return (Style)value;
            }

            // The indexer throws if neither dictionary holds the key.
            return (Style)Application.Current.Resources[key];
        }
    }
}
