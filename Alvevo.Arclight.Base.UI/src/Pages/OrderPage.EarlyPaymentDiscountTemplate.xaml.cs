/*
 * Code-behind for the compiled order page, plus a nested helper that builds the
 * early-payment-discount row in code rather than XAML. LoadDataTemplate makes a layout with two
 * parts: a pay-before date on the left, and the discount percentage and discounted amount on the
 * right, followed by a separator. Each binding path resolves against whatever BindingContext the
 * built view receives. Styles, colours and converters come from application resources through
 * GetResource.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
        public OrderPage()
        {
            InitializeComponent();
        }

        private sealed class EarlyPaymentDiscountTemplate
        {
            /// <summary>
            /// Each call builds a fresh view tree, so no two bound items share controls or
            /// triggers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout();

                // The negative horizontal margin cancels the matching horizontal padding. The
                // row's background stretches 16 units past the parent on both sides, while its
                // content stays at the original inset.
                var row = new StackLayout
                {
                    Margin = new Thickness(-16d, 0d),
                    Padding = new Thickness(16d, 8d),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d
                };

                // When the bound IsApplied value matches "True", the row takes the success
                // background. When the trigger stops matching, the background reverts to its
                // previous value.
                var appliedTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("IsApplied"),
                    Value = "True"
                };
                appliedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = GetResource("BackgroundSuccessColor")
                });
                row.Triggers.Add(appliedTrigger);

                var dateStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var payBeforeLabel = new Label
                {
                    Style = (Style)GetResource("LabelSecondary"),
                    Text = "Pay before"
                };
                // Text colour follows IsValid through a converter resource, as do the date and
                // amount labels below.
                payBeforeLabel.SetBinding(Label.TextColorProperty,
                    new Binding("IsValid", converter: (IValueConverter)GetResource("EnabledColorConverter")));
                dateStack.Children.Add(payBeforeLabel);

                var payBeforeDateLabel = new Label
                {
                    AutomationId = "textPayBeforeDate",
                    Style = (Style)GetResource("LabelMain")
                };
                // The space after the colon is part of the custom format, so the text starts with
                // a space. Each "/" is replaced by the current culture's date separator.
                payBeforeDateLabel.SetBinding(Label.TextProperty,
                    new Binding("PayBeforeDateTime", stringFormat: "{0: dd/MM/yyyy}"));
                payBeforeDateLabel.SetBinding(Label.TextColorProperty,
                    new Binding("IsValid", converter: (IValueConverter)GetResource("EnabledColorConverter")));
                dateStack.Children.Add(payBeforeDateLabel);

                row.Children.Add(dateStack);

                var amountStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Vertical
                };

                var discountLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)GetResource("LabelSecondary")
                };
                // A value of 5 displays as "-5%".
                discountLabel.SetBinding(Label.TextProperty,
                    new Binding("DiscountPercentage", stringFormat: "-{0}%"));
                // This converter gets the LightGray resource as its parameter, unlike the labels
                // that use EnabledColorConverter.
                discountLabel.SetBinding(Label.TextColorProperty,
                    new Binding("IsValid",
                        converter: (IValueConverter)GetResource("DangerColorConverter"),
                        converterParameter: GetResource("LightGray")));
                amountStack.Children.Add(discountLabel);

                var amountLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)GetResource("LabelMain")
                };
                amountLabel.SetBinding(Label.TextColorProperty,
                    new Binding("IsValid", converter: (IValueConverter)GetResource("EnabledColorConverter")));

                // The currency symbol, a literal space and the amount are bound as separate spans.
                // For example, symbol "$" and amount 12.5 give "$ 12.50", because f2 forces two
                // decimals.
                var amountText = new FormattedString();
                var currencySpan = new Span();
                currencySpan.SetBinding(Span.TextProperty, new Binding("CurrencySymbol"));
                amountText.Spans.Add(currencySpan);
                amountText.Spans.Add(new Span { Text = " " });
                var amountSpan = new Span();
                amountSpan.SetBinding(Span.TextProperty,
                    new Binding("DiscountedPaymentAmount", stringFormat: "{0:f2}"));
                amountText.Spans.Add(amountSpan);
                amountLabel.FormattedText = amountText;
                amountStack.Children.Add(amountLabel);

                row.Children.Add(amountStack);
                root.Children.Add(row);

                // The separator sits outside the coloured row, so it never takes the success
                // background.
                var separator = new BoxView
                {
                    Style = (Style)GetResource("Separator")
                };
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Returns null when no Application instance exists or the key is absent. Callers then
            /// receive a null style, converter or colour instead of an exception.
            /// </summary>
            private static object GetResource(string key)
            {
                return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value)
                    ? value
                    : null;
            }
        }
    }
}
