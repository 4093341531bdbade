/*
 * Builds in code the row view for one coupon on the direct order page: a horizontal StackLayout
 * with a left label reading the translated word for coupon followed by the uppercased coupon code
 * in parentheses, and a right-aligned label showing the deduction as a minus sign, currency symbol
 * and amount. Styles, colours and the converter come from FindResource, which tries each entry of
 * parentValues in order before the application's resources, so parentValues must be set before
 * LoadDataTemplate runs for ancestor resources to take effect.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using MvvmCross.Forms.Bindings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        private sealed partial class CouponTemplates
        {
            internal sealed partial class CouponTemplateLoader
            {
                // The ancestors (nearest first) whose resources FindResource looks in before the application's.
                internal object[] parentValues = new object[0];

                /// <summary>
                /// Each call builds a new set of views. The Code binding has no explicit source, so
                /// it reads from whatever binding context the returned layout inherits.
                /// </summary>
                internal object LoadDataTemplate()
                {
                    var layout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal
                    };

                    var couponCodeLabel = new Label
                    {
                        AutomationId = "textCouponCode",
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Style = (Style)FindResource("LabelSecondary"),
                        TextColor = (Color)FindResource("ArcLightBlue")
                    };
                    var couponCodeText = new FormattedString();
                    couponCodeText.Spans.Add(new Span
                    {
                        Text = (string)new TranslateExtension { Text = "Coupon" }.ProvideValue(null)
                    });
                    couponCodeText.Spans.Add(new Span { Text = " (" });
                    var codeSpan = new Span();
                    // The converter is looked up when the view is built, so a missing
                    // UppercaseConverter key fails here rather than when the binding first
                    // updates.
                    codeSpan.SetBinding(Span.TextProperty, new Binding("Code", converter: (IValueConverter)FindResource("UppercaseConverter")));
                    couponCodeText.Spans.Add(codeSpan);
                    couponCodeText.Spans.Add(new Span { Text = ")" });
                    couponCodeLabel.FormattedText = couponCodeText;
                    layout.Children.Add(couponCodeLabel);

                    var deductionLabel = new Label
                    {
                        AutomationId = "textCouponDeductionAmount",
                        HorizontalOptions = LayoutOptions.End,
                        Style = (Style)FindResource("LabelSecondary"),
                        TextColor = (Color)FindResource("ArcLightBlue")
                    };
                    var deductionText = new FormattedString();
                    deductionText.Spans.Add(new Span { Text = "-" });
                    var currencySymbolSpan = new Span();
                    // The currency symbol is not read from the coupon item. The binding walks up
                    // to the first ancestor whose binding context is an OrderViewModel and reads
                    // CurrencySymbol there.
                    currencySymbolSpan.SetBinding(Span.TextProperty, new Binding("CurrencySymbol",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderViewModel))));
                    deductionText.Spans.Add(currencySymbolSpan);
                    var amountSpan = new Span();
                    amountSpan.SetValue(Bi.ndProperty, "Text Currency(Amount)");
                    deductionText.Spans.Add(amountSpan);
                    deductionLabel.FormattedText = deductionText;
                    layout.Children.Add(deductionLabel);

                    return layout;
                }

                /// <summary>
                /// Earlier entries in parentValues shadow later ones. An element contributes its
                /// Resources, a dictionary is searched directly, and any other object is skipped.
                /// </summary>
                private object FindResource(string key)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                            return value;
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                            return value;
                    }
                    // Reached only when no entry in parentValues has the key. The indexer throws
                    // if the application's dictionary lacks it too.
                    return Application.Current.Resources[key];
                }
            }
        }
    }
}
