/*
 * Builds in code the row template for batch items: a grid with connector lines on the left and a
 * framed row holding the batch number and a stock label. CreateBatchItemTemplate wraps
 * LoadBatchItemTemplate in a DataTemplate, which calls it to build each row's grid. Every style
 * and color comes from FindStaticResource, which searches this view, then its ancestors, then the
 * application, and throws if the key is found in none of them.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BatchInventoryExpanderView : Grid {
		public BatchInventoryExpanderView() {
			InitializeComponent();
		}

		protected DataTemplate CreateBatchItemTemplate() {
			return new DataTemplate(LoadBatchItemTemplate);
		}

		private object LoadBatchItemTemplate() {
			// The columns split 1:1:7, so the connectors take two ninths of the width, and the
			// 50-unit height is divided into two equal rows.
			var grid = new Grid {
				ColumnDefinitions = new ColumnDefinitionCollection {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) }
				},
				ColumnSpacing = 0,
				HeightRequest = 50,
				RowDefinitions = new RowDefinitionCollection {
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
				},
				RowSpacing = 0
			};

			var verticalLine = new Line();
			// Spanning both rows and columns 0–1, then centering, places the line on the border
			// between the two narrow columns.
			Grid.SetRowSpan(verticalLine, 2);
			Grid.SetColumnSpan(verticalLine, 2);
			verticalLine.BackgroundColor = (Color)FindStaticResource("VeryLightGray");
			verticalLine.HorizontalOptions = LayoutOptions.Center;
			verticalLine.WidthRequest = 1;
			// For the last item, the line shrinks to the top row, so it ends where the horizontal
			// connector starts.
			var lastItemTrigger = new DataTrigger(typeof(Line)) {
				Binding = new Binding("IsLastItem"),
				Value = "True"
			};
			lastItemTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
			verticalLine.Triggers.Add(lastItemTrigger);
			grid.Children.Add(verticalLine);

			var horizontalLine = new Line();
			// The line sits at the top of row 1, which is mid-height, so it meets the vertical
			// line.
			Grid.SetRow(horizontalLine, 1);
			Grid.SetColumn(horizontalLine, 1);
			horizontalLine.BackgroundColor = (Color)FindStaticResource("VeryLightGray");
			horizontalLine.HeightRequest = 1;
			horizontalLine.VerticalOptions = LayoutOptions.Start;
			grid.Children.Add(horizontalLine);

			var frame = new Frame();
			Grid.SetRowSpan(frame, 2);
			Grid.SetColumn(frame, 2);
			frame.Margin = new Thickness(0, 8, 0, 0);
			frame.Style = (Style)FindStaticResource("frameStyle");

			var stack = new StackLayout { Orientation = StackOrientation.Horizontal };

			var batchNumberLabel = new Label { Style = (Style)FindStaticResource("itemTitleStyle") };
			batchNumberLabel.SetBinding(Label.TextProperty, nameof(InventoryBatchItemViewModel.BatchNumber));
			// A batch without a number gets a lighter text color.
			var emptyBatchTrigger = new DataTrigger(typeof(Label)) {
				Binding = new Binding("IsEmptyNumberBatch"),
				Value = "True"
			};
			emptyBatchTrigger.Setters.Add(new Setter {
				Property = Label.TextColorProperty,
				Value = FindStaticResource("Gray-E8")
			});
			batchNumberLabel.Triggers.Add(emptyBatchTrigger);
			stack.Children.Add(batchNumberLabel);

			var stockLabel = new Label { Style = (Style)FindStaticResource("stockLabelStyle") };
			stack.Children.Add(stockLabel);

			frame.Content = stack;
			grid.Children.Add(frame);
			return grid;
		}

		private object FindStaticResource(string key) {
			// The search starts from this view, not from the template grid, so only this view's
			// ancestors are searched.
			for (Element element = this; element != null; element = element.Parent) {
				if (element is VisualElement visual && visual.Resources.TryGetValue(key, out var value))
					return value;
			}
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return appValue;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
