/*
 * Builds the visual tree of one advanced-search chip in code and returns it as the template root.
 * The outer bordered box runs the view model's search command when tapped. Its label shows the
 * item's SearchValue, and a round button beside it runs the remove command with that item. Colors
 * and the icon style are looked up when the chip is built, so a missing resource key fails at that
 * point.
 */
using System;
using Xamarin.Forms;
using Syncfusion.XForms.Border;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
	public partial class PellaDexCatalogView : BaseSimpleContentView
	{
		private sealed partial class qr
		{
			internal object LoadDataTemplate()
			{
				// Every FindStaticResource call resolves at construction and throws on a missing
				// key, so any absent color aborts building the whole chip.
				var searchFieldBorder = new SfBorder
				{
					Padding = new Thickness(6d, 4d),
					CornerRadius = new Thickness(4d),
					BackgroundColor = (Color)FindStaticResource("Gray-100"),
					BorderColor = (Color)FindStaticResource("Gray-300")
				};

				var searchTap = new TapGestureRecognizer();
				// Both commands bind to the nearest ancestor whose BindingContext is a
				// PellaDexCatalogViewModel, because the chip's own context is the search item and
				// carries no commands.
				searchTap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("SearchCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PellaDexCatalogViewModel))));
				searchFieldBorder.GestureRecognizers.Add(searchTap);

				// The Auto column sizes to the value text, and the Star column gives the remove
				// button whatever width is left.
				var layout = new Grid
				{
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star }
					}
				};

				var valueLabel = new Label
				{
					TextColor = (Color)FindStaticResource("Black")
				};
				Grid.SetColumn(valueLabel, 0);
				// This path has no source, so it resolves against the chip's own BindingContext,
				// the search item.
				valueLabel.SetBinding(Label.TextProperty, new Binding("SearchValue"));
				layout.Children.Add(valueLabel);

				var removeBorder = new SfBorder
				{
					BackgroundColor = (Color)FindStaticResource("Gray-700"),
					BorderColor = Color.Transparent,
					CornerRadius = new Thickness(50d)
				};
				Grid.SetColumn(removeBorder, 1);

				var removeTap = new TapGestureRecognizer();
				// "." binds the whole search item, so the remove command receives exactly the
				// chip's item to drop.
				removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("RemoveAdvanceSearchParameterCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PellaDexCatalogViewModel))));
				removeBorder.GestureRecognizers.Add(removeTap);

				var removeIcon = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = 16d,
					TextColor = (Color)FindStaticResource("Gray-100"),
					Style = (Style)FindStaticResource("IconFontArclight"),
					Text = "\uE85D"
				};
				removeBorder.Content = removeIcon;
				layout.Children.Add(removeBorder);

				searchFieldBorder.Content = layout;
				// The outer border is the root, so the search tap covers the entire chip surface.
				return searchFieldBorder;
			}

			private object FindStaticResource(string key)
			{
				// The first element holding the key wins. Entries that are not a VisualElement, or
				// have null Resources, are skipped.
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}

				// Application resources are checked only after no element in parentValues had the
				// key.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				throw new InvalidOperationException($"StaticResource not found for key {key}");
			}
		}
	}
}
