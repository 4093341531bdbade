/*
 * Builds in code the row layout for one document item in a multi-payment list, and looks up styles
 * and converters the way a XAML static resource lookup would. LoadDocumentItemTemplate creates a
 * four-column, two-row Grid holding an SVG icon, the method name, the amount, and a details block
 * under the name. Nearly all of its values come from bindings on the item's binding context.
 * GetStaticResource searches this layout, then its parents, then the application's resources, so
 * the template needs a view tree or app that defines each requested key.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.UI.Elements;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
	public partial class MultiPaymentMethods : StackLayout
	{
		/// <summary>
		/// Each call builds a new element tree, so items never share controls. Style and converter
		/// lookups run during the build, so a missing key fails here rather than at render time.
		/// </summary>
		private object LoadDocumentItemTemplate()
		{
			var gridDocumentItem = new Grid
			{
				Padding = new Thickness(0.0, 8.0),
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
				},
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
				},
				RowSpacing = 0.0,
				VerticalOptions = LayoutOptions.Start,
			};

			var cachedImageDocumentItem = new SvgCachedImage
			{
				Margin = new Thickness(0.0, 0.0, 6.0, 0.0),
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
			};
			// Default icon source; the two triggers below replace it depending on IsNewPayment.
			cachedImageDocumentItem.SetBinding(CachedImage.SourceProperty, new Binding("SvgIconPath"));
			cachedImageDocumentItem.WidthRequest = 20.0;

			// While IsNewPayment matches true, the source stays bound to SvgIconPath, the same as
			// the default.
			var newPaymentTrigger = new DataTrigger(typeof(SvgCachedImage))
			{
				Binding = new Binding("IsNewPayment"),
				Value = "True",
			};
			newPaymentTrigger.Setters.Add(new Setter
			{
				Property = CachedImage.SourceProperty,
				Value = new Binding("SvgIconPath"),
			});
			cachedImageDocumentItem.Triggers.Add(newPaymentTrigger);

			// While IsNewPayment matches false, a fixed credit-note SVG embedded resource replaces
			// the per-item icon.
			var creditNoteTrigger = new DataTrigger(typeof(SvgCachedImage))
			{
				Binding = new Binding("IsNewPayment"),
				Value = "False",
			};
			creditNoteTrigger.Setters.Add(new Setter
			{
				Property = CachedImage.SourceProperty,
				Value = new ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.CreditNote.svg"),
			});
			cachedImageDocumentItem.Triggers.Add(creditNoteTrigger);
			gridDocumentItem.Children.Add(cachedImageDocumentItem);

			var labelDocumentItemMethodName = new Label
			{
				AutomationId = "textPaymentMethod",
				HorizontalOptions = LayoutOptions.StartAndExpand,
			};
			// Column 1 is Star-sized, so the name takes whatever width the Auto-sized icon and
			// amount columns leave.
			Grid.SetColumn(labelDocumentItemMethodName, 1);
			labelDocumentItemMethodName.Style = (Style)GetStaticResource("LabelMain");
			// Binding to "." hands the whole item to the converter, so the displayed name can be
			// built from several of its properties.
			labelDocumentItemMethodName.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)GetStaticResource("MultiPaymentMethodNameConverter")));
			labelDocumentItemMethodName.VerticalTextAlignment = TextAlignment.Center;
			gridDocumentItem.Children.Add(labelDocumentItemMethodName);

			var priceLabelDocumentItemValue = new PriceLabel
			{
				AutomationId = "textPaymentAmount",
			};
			Grid.SetColumn(priceLabelDocumentItemValue, 2);
			priceLabelDocumentItemValue.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding("CurrencySymbol"));
			priceLabelDocumentItemValue.Style = (Style)GetStaticResource("LabelSecondaryBold");
			// The item's OutstandingAmount is shown through the tax-exclusive price property.
			priceLabelDocumentItemValue.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("OutstandingAmount"));
			gridDocumentItem.Children.Add(priceLabelDocumentItemValue);

			var layoutDocumentDetails = new StackLayout
			{
				Spacing = 0.0,
			};
			// Placing the details in row 1, column 1 lines them up under the name text and leaves
			// the icon column empty in that row.
			Grid.SetRow(layoutDocumentDetails, 1);
			Grid.SetColumn(layoutDocumentDetails, 1);

			var labelDocumentPaymentDetails = new Label
			{
				AutomationId = "textPaymentDetails",
				HorizontalOptions = LayoutOptions.StartAndExpand,
			};
			// Visibility is bound to a flag, so an absent detail takes no space in the
			// zero-spacing stack.
			labelDocumentPaymentDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDisplayDocumentDetails"));
			labelDocumentPaymentDetails.Style = (Style)GetStaticResource("LabelSecondary");
			labelDocumentPaymentDetails.SetBinding(Label.TextProperty, new Binding("DisplayDocumentDetails"));
			labelDocumentPaymentDetails.VerticalTextAlignment = TextAlignment.Center;
			layoutDocumentDetails.Children.Add(labelDocumentPaymentDetails);

			var labelDocumentItemPaymentDate = new Label
			{
				AutomationId = "textPaymentDate",
				HorizontalOptions = LayoutOptions.StartAndExpand,
			};
			labelDocumentItemPaymentDate.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasValueDate"));
			labelDocumentItemPaymentDate.Style = (Style)GetStaticResource("LabelSecondary");
			labelDocumentItemPaymentDate.SetBinding(Label.TextProperty, new Binding("ValueDate"));
			labelDocumentItemPaymentDate.VerticalTextAlignment = TextAlignment.Center;
			layoutDocumentDetails.Children.Add(labelDocumentItemPaymentDate);

			gridDocumentItem.Children.Add(layoutDocumentDetails);
			return gridDocumentItem;
		}

		private object GetStaticResource(string key)
		{
			for (Element element = this; element != null; element = element.Parent)
			{
				// The first match wins, so a key defined nearer this view overrides the same key
				// defined further up or at application level.
				if (element is VisualElement visualElement && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out var value))
					return value;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				return applicationValue;

			// Reached only when no ancestor and no application dictionary has the key.
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
