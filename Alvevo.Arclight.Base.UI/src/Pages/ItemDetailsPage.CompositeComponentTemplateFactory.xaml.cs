/*
 * Builds, in code, the row template for composite components on the item details page. Each row
 * shows the component's selection name with a trailing icon glyph. Tapping a row sends the row's
 * binding context to a command found on the ancestor ItemDetailsViewModel. Label styles are looked
 * up in page resources first, then in application resources.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
	{
		public ItemDetailsPage()
		{
			InitializeComponent();
		}

		private DataTemplate CreateCompositeComponentTemplate()
		{
			return new DataTemplate(() =>
			{
				var container = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Spacing = 0
				};

				var tapGesture = new TapGestureRecognizer();
				// The row's binding context is the item, so the command is found on the nearest
				// ancestor whose binding context is an ItemDetailsViewModel.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("SelectAndNavigateToCompositeComponentPageCommand",
						source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ItemDetailsViewModel))));
				// "." passes the whole row item as the parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				container.GestureRecognizers.Add(tapGesture);

				var row = new StackLayout
				{
					Margin = new Thickness(0, 0, 0, 8),
					Orientation = StackOrientation.Horizontal,
					Spacing = 0
				};

				var textColumn = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0
				};

				var nameLabel = new Label
				{
					Style = (Style)FindResource("LabelMain")
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("CompositeComponent.ComponentSelectionName"));
				textColumn.Children.Add(nameLabel);
				row.Children.Add(textColumn);

				var arrowLabel = new Label
				{
					Style = (Style)FindResource("IconFontArclight"),
					Text = "\uE85C",
					VerticalTextAlignment = TextAlignment.Center
				};
				row.Children.Add(arrowLabel);

				container.Children.Add(row);
				return container;
			});
		}

		private object FindResource(string key)
		{
			// Page resources win over application resources with the same key.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
			{
				return appValue;
			}

			// Returned when neither dictionary holds the key.
			return null;
		}
	}
}
