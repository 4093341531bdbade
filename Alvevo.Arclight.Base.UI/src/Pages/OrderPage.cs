/*
 * Builds in code the row shown for one coupon line of an order: a left label reading the
 * translated "Coupon" word followed by the coupon code in parentheses, and a right label showing a
 * minus sign, a currency symbol and an amount. Styles, colours and the converter come from a
 * helper that looks in page resources before application resources.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using MvvmCross.Forms.Bindings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class OrderPage : BaseContentPage<OrderViewModel>
	{
		private object LoadDataTemplate()
		{
			var couponCodeSpan = new Span();
			// The path resolves against the row's own binding context, and the code is passed
			// through the resource-defined "UppercaseConverter".
			couponCodeSpan.SetBinding(Span.TextProperty,
				new Binding(nameof(WpCouponLineItem.Code), converter: (IValueConverter)GetStaticResource("UppercaseConverter")));

			var currencySymbolSpan = new Span();
			// Walks up to the nearest ancestor whose binding context is an OrderViewModel, so each
			// row reads CurrencySymbol from the page's view model rather than from the coupon
			// item.
			currencySymbolSpan.SetBinding(Span.TextProperty,
				new Binding("CurrencySymbol", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderViewModel))));

			var amountSpan = new Span();
			amountSpan.SetValue(Bi.ndProperty, "Text Currency(Amount)");

			return new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					new Label { AutomationId = "textCouponCode",
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Style = (Style)GetStaticResource("LabelSecondary"),
						TextColor = (Color)GetStaticResource("ArcLightBlue"),
						FormattedText = new FormattedString
							{
								Spans =
								{
									new Span{ Text = (string)new TranslateExtension { Text = "Coupon" }.ProvideValue(null) },
									new Span{ Text = " (" },
									couponCodeSpan,
									new Span { Text = ")"}
								}
							}
					},

					new Label { AutomationId = "textCouponDeductionAmount", Style = (Style)GetStaticResource("LabelSecondary"),
						HorizontalOptions = LayoutOptions.End,
						TextColor = ((Color)GetStaticResource("ArcLightBlue")),
						FormattedText = new FormattedString
						{
							Spans =
							{
								new Span { Text = "-" },
								currencySymbolSpan,
								amountSpan,
							}
						}
					}
				}  
			};
		}

		/// <summary>
		/// Checks the page's own dictionary first, so a page-level entry overrides an
		/// application-wide one with the same key.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
