/*
 * Builds the row layout for the volume-pricing list, where each row shows a quantity threshold and
 * a unit price taken from the item it is bound to. LoadDataTemplate assigns a DataTemplate to
 * VolumeInfo.ItemTemplate. The template's factory runs for each row it creates, building new
 * labels and bindings every time. Label styles come from the page's resources when present,
 * otherwise from the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        void LoadDataTemplate()
        {
            // Runs once for every label the factory creates. The page dictionary takes priority
            // over the application dictionary, and if neither holds the key, the application
            // indexer throws.
            Style FindCatalogUomStyle()
            {
                if (Resources != null && Resources.TryGetValue("LabelCatalogUOM", out var pageStyle))
                    return (Style)pageStyle;
                return (Style)Application.Current.Resources["LabelCatalogUOM"];
            }

            VolumeInfo.ItemTemplate = new DataTemplate(() =>
            {
                var gridVolumeItem = new Grid
                {
                    Padding = new Thickness(0),
                    ColumnSpacing = 8,
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
                };

                // The stack is added to the grid without a row or column, so it sits in row 0,
                // column 0.
                var stackVolumeItemQuantity = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0, 4)
                };

                // Fixed text with no binding, placed before the quantity, so a row reads like "≥
                // 10" followed by the price.
                var lblVolumeQualifier = new Label 
                { 
                    Style = FindCatalogUomStyle(),
                    Padding = new Thickness(0, 0, 4, 0),
                    Text = " ≥",
                    HeightRequest = 18
                };

                stackVolumeItemQuantity.Children.Add(lblVolumeQualifier);

                var lblVolumeQuantity = new Label
                {
                    Style = FindCatalogUomStyle(),
                    Padding = new Thickness(0, 0, 4, 0),
                    AutomationId = "textVolumeQuantity",
                    HeightRequest = 18
                };
                // The path resolves against each row's BindingContext. nameof only supplies the
                // property name as a string, so renaming the property keeps the path in step.
                lblVolumeQuantity.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.ConditionValue));

                stackVolumeItemQuantity.Children.Add(lblVolumeQuantity);

                var lblVolumePrice = new PriceLabel
                {
                    Style = FindCatalogUomStyle(),
                    Padding = new Thickness(4, 0, 0, 0),
                    AutomationId = "textVolumePrice",
                    HeightRequest = 18
                };
                // All four values are handed to PriceLabel; which of the two prices is shown is
                // not decided here.
                lblVolumePrice.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));
                lblVolumePrice.SetBinding(PriceLabel.ShouldIncludeTaxProperty, nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax));
                lblVolumePrice.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));
                lblVolumePrice.SetBinding(PriceLabel.TaxInclusivePriceProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice));

                stackVolumeItemQuantity.Children.Add(lblVolumePrice);

                gridVolumeItem.Children.Add(stackVolumeItemQuantity);

                // The grid is the row's root view, and the stack and labels inherit the
                // BindingContext the list gives it.
                return gridVolumeItem;
            });
        }
    }
}
