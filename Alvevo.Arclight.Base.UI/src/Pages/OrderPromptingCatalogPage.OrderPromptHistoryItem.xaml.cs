/*
 * Presents the order prompting catalog page and builds, in code, the view for one order prompt
 * history row. The row is a three-column grid with a one-unit-high separator row on top and three
 * labels below. The labels' text comes from bindings to OrderPromptHistoryCatalogItem properties,
 * so values appear only when the row's binding context is such an item.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Humanizer;
using MvvmCross.Forms.Presenters.Attributes;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
	{
		public OrderPromptingCatalogPage()
		{
			// Loads the compiled XAML half of this partial class; elements named there are not set
			// before this call.
			InitializeComponent();
		}

		private static View CreateOrderPromptHistoryItemView()
		{
			// Star widths split the width 2.5:4:4, so out of 10.5 units the date column gets about
			// 24% and each quantity column about 38%.
			var grid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1) },
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			var separator = new BoxView();
			separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
			// Spanning all three columns runs the separator across the full row, and row 0's
			// height of 1 keeps it a thin line.
			Grid.SetColumnSpan(separator, 3);
			grid.Children.Add(separator);

			var eventDateLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
			eventDateLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
			// nameof keeps the binding path in step with a property rename; the path is resolved
			// against each row's binding context.
			eventDateLabel.SetBinding(Label.TextProperty, nameof(OrderPromptHistoryCatalogItem.StockCountEventDateString));
			Grid.SetRow(eventDateLabel, 1);
			Grid.SetColumn(eventDateLabel, 0);
			grid.Children.Add(eventDateLabel);

			var stockCountLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			stockCountLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
			stockCountLabel.SetBinding(Label.TextProperty, nameof(OrderPromptHistoryCatalogItem.StockCountQuantity));
			Grid.SetRow(stockCountLabel, 1);
			Grid.SetColumn(stockCountLabel, 1);
			grid.Children.Add(stockCountLabel);

			var orderQuantityLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			orderQuantityLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
			orderQuantityLabel.SetBinding(Label.TextProperty, nameof(OrderPromptHistoryCatalogItem.OrderHistoryQuantity));
			Grid.SetRow(orderQuantityLabel, 1);
			Grid.SetColumn(orderQuantityLabel, 2);
			grid.Children.Add(orderQuantityLabel);

			return grid;
		}
	}
}
