/*
 * Builds the row layout for each top insight entry in code, as a DataTemplate whose factory
 * returns a grid of labels bound by property name to a TopInsightCustomerProductItemViewModel.
 * CreateTopInsightItemTemplate places index, name and amount, then uses CreateGrowthLabel for four
 * growth labels stacked in the last column. Bindings name no source, so they resolve against each
 * row's binding context.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
	{
        private DataTemplate CreateTopInsightItemTemplate()
        {
            // The lambda runs each time the template is realised, so every row gets its own labels
            // and grid rather than sharing views.
            return new DataTemplate(() =>
            {
                var indexLabel = new Label();
                indexLabel.SetBinding(Label.TextProperty, nameof(TopInsightCustomerProductItemViewModel.IndexNumber));

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(TopInsightCustomerProductItemViewModel.Name));

                var currencyLabel = new Label();
                currencyLabel.SetBinding(Label.TextProperty, nameof(TopInsightCustomerProductItemViewModel.CurrencySymbol));

                var amountLabel = new Label();
                amountLabel.SetBinding(Label.TextProperty, nameof(TopInsightCustomerProductItemViewModel.TotalAmount));

                // Currency symbol and amount share one cell, so column 2 sizes to their combined
                // width.
                var amountLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { currencyLabel, amountLabel }
                };

                var increaseLabel = CreateGrowthLabel(nameof(TopInsightCustomerProductItemViewModel.IsIncreaseVisible));
                var decreaseLabel = CreateGrowthLabel(nameof(TopInsightCustomerProductItemViewModel.IsDecreaseVisible));
                var remainLabel = CreateGrowthLabel(nameof(TopInsightCustomerProductItemViewModel.IsRemainVisible));
                var noneLabel = CreateGrowthLabel(nameof(TopInsightCustomerProductItemViewModel.IsNoneVisible));

                // Only the second column is Star, so the name gets whatever width the three Auto
                // columns leave.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                grid.Children.Add(indexLabel, 0, 0);
                grid.Children.Add(nameLabel, 1, 0);
                grid.Children.Add(amountLayout, 2, 0);
                // All four growth labels share cell (3, 0); the view model's visibility flags pick
                // which shows, and if several are true they draw over each other.
                grid.Children.Add(increaseLabel, 3, 0);
                grid.Children.Add(decreaseLabel, 3, 0);
                grid.Children.Add(remainLabel, 3, 0);
                grid.Children.Add(noneLabel, 3, 0);

                return grid;
            });
        }

        /// <summary>
        /// Each label differs only in which boolean drives IsVisible; its text is always
        /// GrowthValue.
        /// </summary>
        private static Label CreateGrowthLabel(string visibilityPath)
        {
            var label = new Label();
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            label.SetBinding(Label.TextProperty, nameof(TopInsightCustomerProductItemViewModel.GrowthValue));
            return label;
        }
	}
}
