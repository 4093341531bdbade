/*
 * Builds, in code, the item template for early-payment discount rows on the direct order page.
 * CreateEarlyPaymentDiscountTemplate returns a DataTemplate whose factory creates a row of labels
 * bound to EarlyPaymentDiscountItemViewModel properties. Every style, color and converter comes
 * from GetResource, so those keys must exist in the page's or the application's resources before a
 * row is built.
 */
using System;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation( WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        public OrderPageDirect()
        {
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// Looks the key up in the page's own Resources first and only then in
        /// Application.Current.Resources, so a page-level entry overrides an app-wide one with the
        /// same key.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The factory lambda runs each time the template is instantiated, so each row gets its own
        /// controls and does its own resource lookups.
        /// </summary>
        private DataTemplate CreateEarlyPaymentDiscountTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout();

                // The negative horizontal margin pulls the row 16 units past its container on each
                // side and the matching padding moves the content back in, so the success
                // background spans the full width.
                var discountRow = new StackLayout
                {
                    Margin = new Thickness(-16, 0),
                    Padding = new Thickness(16, 8),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                // When the item's IsApplied binding matches the value "True", the row background
                // switches to BackgroundSuccessColor.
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
                discountRow.Triggers.Add(appliedTrigger);

                var dateColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var payBeforeCaption = new Label
                {
                    Style = (Style)GetResource("LabelSecondary"),
                    Text = "Pay before"
                };
                // The caption, the date and the amount all pass IsValid through
                // EnabledColorConverter, so their color follows whether the discount is still
                // valid.
                payBeforeCaption.SetBinding(Label.TextColorProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.IsValid),
                        converter: (IValueConverter)GetResource("EnabledColorConverter")));
                dateColumn.Children.Add(payBeforeCaption);

                var payBeforeDate = new Label
                {
                    Style = (Style)GetResource("LabelMain")
                };
                // The custom format begins with a space, so the rendered date starts with a space
                // before the day/month/year digits.
                payBeforeDate.SetBinding(Label.TextProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.PayBeforeDateTime),
                        stringFormat: "{0: dd/MM/yyyy}"));
                payBeforeDate.SetBinding(Label.TextColorProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.IsValid),
                        converter: (IValueConverter)GetResource("EnabledColorConverter")));
                dateColumn.Children.Add(payBeforeDate);

                discountRow.Children.Add(dateColumn);

                var amountColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Vertical
                };

                var percentageLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)GetResource("LabelSecondary")
                };
                // A DiscountPercentage of 2 renders as "-2%".
                percentageLabel.SetBinding(Label.TextProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.DiscountPercentage),
                        stringFormat: "-{0}%"));
                // Unlike the other labels, this one uses DangerColorConverter and passes the
                // LightGray resource as the converter parameter.
                percentageLabel.SetBinding(Label.TextColorProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.IsValid),
                        converter: (IValueConverter)GetResource("DangerColorConverter"),
                        converterParameter: GetResource("LightGray")));
                amountColumn.Children.Add(percentageLabel);

                var amountLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)GetResource("LabelMain")
                };
                amountLabel.SetBinding(Label.TextColorProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.IsValid),
                        converter: (IValueConverter)GetResource("EnabledColorConverter")));

                // The spans join the symbol, a literal space and the amount, so CurrencySymbol "$"
                // with DiscountedPaymentAmount 12.5 gives "$ 12.50".
                var amountText = new FormattedString();
                var currencySpan = new Span();
                currencySpan.SetBinding(Span.TextProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.CurrencySymbol)));
                amountText.Spans.Add(currencySpan);
                amountText.Spans.Add(new Span { Text = " " });
                var discountedAmountSpan = new Span();
                // "#.00" always prints two decimals but drops a zero integer part, so 0.5 renders
                // as ".50".
                discountedAmountSpan.SetBinding(Span.TextProperty,
                    new Binding(nameof(EarlyPaymentDiscountItemViewModel.DiscountedPaymentAmount),
                        stringFormat: "{0:#.00}"));
                amountText.Spans.Add(discountedAmountSpan);
                amountLabel.FormattedText = amountText;
                amountColumn.Children.Add(amountLabel);

                discountRow.Children.Add(amountColumn);
                root.Children.Add(discountRow);

                // The separator is added to the outer stack below the row, outside the row's
                // margin and success background.
                root.Children.Add(new BoxView
                {
                    Style = (Style)GetResource("Separator")
                });

                return root;
            });
        }
    }
}
