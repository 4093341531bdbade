/*
 * Builds in code the view tree for one line item of the order cart, the layout a DataTemplate
 * would otherwise declare in XAML. LoadDataTemplate makes a fresh tree on every call and returns
 * it as an object, so each item gets its own controls, and every binding path is resolved against
 * that item's binding context. Styles and colours are attached with SetDynamicResource, so they
 * come from the application's resource dictionaries at runtime. The Columns helper parses column
 * widths from the same string syntax XAML uses.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class InventoryOrderCartPage : BaseContentPage<InventoryOrderCartViewModel>
	{
		private sealed partial class LineItemTemplate
		{
			/// <summary>
			/// Returns the outer StackLayout. It holds the item content and then a separator line,
			/// so items are divided from one another in the list.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var root = new StackLayout
				{
					Padding = new Thickness(16.0, 0.0),
					Spacing = 0.0
				};

				var content = new StackLayout
				{
					Spacing = 0.0
				};

				// Product header: image on the right, SKU and name on the left
				var headerGrid = new Grid
				{
					ColumnDefinitions = Columns("*,60"),
					RowSpacing = 1.0
				};

				var image = new CachedImage();
				image.SetBinding(CachedImage.SourceProperty, "ImageUrl");
				image.SetDynamicResource(VisualElement.StyleProperty, "FFImageSize");

				var imageBorder = new SfBorder
				{
					Content = image
				};
				// The image spans two rows in the 60-unit right column, beside the SKU and name
				// stack in the star column.
				Grid.SetRowSpan(imageBorder, 2);
				Grid.SetColumn(imageBorder, 1);
				imageBorder.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
				imageBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");
				headerGrid.Children.Add(imageBorder);

				var productInfo = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Spacing = 1.0,
					VerticalOptions = LayoutOptions.Center
				};

				var skuLabel = new Label
				{
					AutomationId = "textProductSKU"
				};
				skuLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSKU");
				skuLabel.SetBinding(Label.TextProperty, "ProductSku");
				productInfo.Children.Add(skuLabel);

				var nameLabel = new Label
				{
					AutomationId = "textProductName"
				};
				nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelProductName");
				nameLabel.SetBinding(Label.TextProperty, "ProductName");
				productInfo.Children.Add(nameLabel);

				headerGrid.Children.Add(productInfo);
				content.Children.Add(headerGrid);

				// Attribute option, quantity and remark toggle
				var inputGrid = new Grid
				{
					Margin = new Thickness(0.0, 12.0, 0.0, 0.0),
					Padding = new Thickness(0.0),
					ColumnDefinitions = Columns("2*,2*,60"),
					RowSpacing = 0.0
				};

				// With the default widths, the attribute label takes one third and the quantity
				// two thirds of the width. For example, 300 units splits into 100 and 200.
				var quantityGrid = new Grid
				{
					ColumnDefinitions = Columns("1*,2*"),
					ColumnSpacing = 0.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End
				};

				// Mirrors a XAML DataTrigger, comparing the bound value with the string form
				// "False". While it matches, the first column shrinks to width 0, leaving the
				// whole row to the quantity entry. When it stops matching, the setter is reverted
				// and the 1*,2* widths return.
				var hideAttributeTrigger = new DataTrigger(typeof(Grid))
				{
					Binding = new Binding("IsAttributeOptionVisible"),
					Value = "False"
				};
				hideAttributeTrigger.Setters.Add(new Setter
				{
					Property = Grid.ColumnDefinitionsProperty,
					Value = Columns("0, *")
				});
				quantityGrid.Triggers.Add(hideAttributeTrigger);

				var inputBorder = new SfBorder
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0)
				};
				// Spans both columns and is added before the attribute and quantity views, so it
				// sits behind them as one shared input frame.
				Grid.SetColumnSpan(inputBorder, 2);
				inputBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderInputField");
				quantityGrid.Children.Add(inputBorder);

				var attributeGrid = new Grid
				{
					ColumnDefinitions = Columns("*,1"),
					ColumnSpacing = 0.0,
					RowSpacing = 0.0
				};
				attributeGrid.SetBinding(VisualElement.IsVisibleProperty, "HasSelectedAttributeOption");

				var uomLabel = new Label
				{
					AutomationId = "textUom"
				};
				uomLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelCatalogUOM");
				uomLabel.SetBinding(Label.TextProperty, "SelectedAttributeOption");
				uomLabel.SetDynamicResource(Label.TextColorProperty, "LightGray");
				attributeGrid.Children.Add(uomLabel);

				var verticalSeparator = new BoxView();
				Grid.SetColumn(verticalSeparator, 1);
				verticalSeparator.SetDynamicResource(VisualElement.HeightRequestProperty, "TextInputHeightDefault");
				verticalSeparator.SetDynamicResource(VisualElement.StyleProperty, "VerticalSeparator");
				attributeGrid.Children.Add(verticalSeparator);

				quantityGrid.Children.Add(attributeGrid);

				var quantityLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = 0.0
				};
				Grid.SetColumn(quantityLayout, 1);

				var quantityEntry = new NumericUpDown
				{
					AutomationId = "entryQuantity",
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				// The minimum is set as a decimal literal, 0m, so the entry cannot step below
				// zero.
				quantityEntry.SetValue(NumericUpDown.MinimumValueProperty, 0m);
				quantityEntry.SetBinding(NumericUpDown.ValueProperty, "Quantity");
				quantityLayout.Children.Add(quantityEntry);

				quantityGrid.Children.Add(quantityLayout);
				inputGrid.Children.Add(quantityGrid);

				var remarkButton = new SfButton
				{
					AutomationId = "btnProductRemark",
					Text = "\uE832"
				};
				Grid.SetColumn(remarkButton, 2);
				remarkButton.SetBinding(SfButton.CommandProperty, "ToggleRemarkCommand");
				remarkButton.SetDynamicResource(VisualElement.StyleProperty, "MainButtonRounded");

				// While the remark editor is hidden, the button takes the success background and
				// inverted text colour. When the editor is shown, these setters are reverted to
				// the style's values.
				var remarkHiddenTrigger = new DataTrigger(typeof(SfButton))
				{
					Binding = new Binding("IsRemarkVisible"),
					Value = "False"
				};

				var firstStop = new SfGradientStop
				{
					Offset = 0.0
				};
				((IDynamicResourceHandler)firstStop).SetDynamicResource(SfGradientStop.ColorProperty, "BackgroundSuccessColor");

				var lastStop = new SfGradientStop
				{
					Offset = 1.0
				};
				((IDynamicResourceHandler)lastStop).SetDynamicResource(SfGradientStop.ColorProperty, "BackgroundSuccessColor");

				// Both stops use the same colour resource at offsets 0 and 1, so the gradient
				// renders as a solid fill.
				var successBrush = new SfLinearGradientBrush();
				successBrush.GradientStops.Add(firstStop);
				successBrush.GradientStops.Add(lastStop);

				remarkHiddenTrigger.Setters.Add(new Setter
				{
					Property = SfButton.BackgroundGradientProperty,
					Value = successBrush
				});
				remarkHiddenTrigger.Setters.Add(new Setter
				{
					Property = SfButton.TextColorProperty,
					Value = new DynamicResource("InvertButtonTextColor")
				});
				remarkButton.Triggers.Add(remarkHiddenTrigger);

				inputGrid.Children.Add(remarkButton);
				content.Children.Add(inputGrid);

				// Remark editor
				var remarkEditor = new Editor();
				remarkEditor.SetBinding(Editor.TextProperty, "Remarks");

				var remarkLayout = new SfTextInputLayout
				{
					AutomationId = "entryProductRemark",
					Hint = (string)new TranslateExtension { Text = "Remark" }.ProvideValue(null),
					ReserveSpaceForAssistiveLabels = false,
					InputView = remarkEditor
				};
				// Bound to the same flag as the button trigger, so the editor is visible exactly
				// when the button shows its non-success look.
				remarkLayout.SetBinding(VisualElement.IsVisibleProperty, "IsRemarkVisible");
				remarkLayout.SetDynamicResource(VisualElement.StyleProperty, "InputLayoutEditor");
				content.Children.Add(remarkLayout);

				root.Children.Add(content);

				var separator = new BoxView
				{
					Margin = new Thickness(0.0, 12.0)
				};
				separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
				root.Children.Add(separator);

				return root;
			}

			/// <summary>
			/// Example: "*,60" gives a star column that fills the remaining width and an absolute
			/// 60-unit column.
			/// </summary>
			private static ColumnDefinitionCollection Columns(string definitions) =>
				(ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString(definitions);
		}
	}
}
