using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages {

    public partial class PaymentSummaryPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.PaymentSummaryViewModel> {

        private sealed partial class me {

            internal object LoadDataTemplate() {
                global::Xamarin.Forms.StackLayout root = new global::Xamarin.Forms.StackLayout();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(root, new global::Xamarin.Forms.Internals.NameScope());
                root.Spacing = 0;

                global::Xamarin.Forms.StackLayout headerRow = new global::Xamarin.Forms.StackLayout();
                headerRow.Orientation = StackOrientation.Horizontal;
                headerRow.Spacing = 0;

                global::Xamarin.Forms.Label dateLabel = new global::Xamarin.Forms.Label();
                dateLabel.AutomationId = "textDate";
                dateLabel.FontSize = 14;
                dateLabel.Style = (Style)GetStaticResource("LabelMain", dateLabel, headerRow, root);
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: (IValueConverter)GetStaticResource("DateConverter", dateLabel, headerRow, root)));
                dateLabel.VerticalTextAlignment = TextAlignment.Center;
                headerRow.Children.Add(dateLabel);

                global::Xamarin.Forms.Label documentNumbersLabel = new global::Xamarin.Forms.Label();
                documentNumbersLabel.Padding = new Thickness(5, 0, 0, 0);
                documentNumbersLabel.LineBreakMode = LineBreakMode.TailTruncation;
                documentNumbersLabel.MaxLines = 1;
                documentNumbersLabel.Style = (Style)GetStaticResource("LabelSecondary", documentNumbersLabel, headerRow, root);
                documentNumbersLabel.SetBinding(Label.TextProperty, new Binding("DisplayDocumentNumbers"));
                documentNumbersLabel.VerticalTextAlignment = TextAlignment.Center;
                headerRow.Children.Add(documentNumbersLabel);

                global::Xamarin.Forms.Label statusLabel = new global::Xamarin.Forms.Label();
                Grid.SetColumn(statusLabel, 1);
                statusLabel.Padding = new Thickness(8, 0, 0, 0);
                statusLabel.FontSize = 10;
                statusLabel.AutomationId = "textPaymentStatus";
                statusLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                statusLabel.MinimumWidthRequest = 120;
                statusLabel.Style = (Style)GetStaticResource("LabelSecondary", statusLabel, headerRow, root);
                statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
                headerRow.Children.Add(statusLabel);
                root.Children.Add(headerRow);

                global::Xamarin.Forms.StackLayout companyRow = new global::Xamarin.Forms.StackLayout();
                companyRow.Orientation = StackOrientation.Horizontal;
                companyRow.Spacing = 0;

                global::Xamarin.Forms.Label companyNameLabel = new global::Xamarin.Forms.Label();
                companyNameLabel.Padding = new Thickness(0, 0, 10, 0);
                companyNameLabel.AutomationId = "textCompanyName";
                companyNameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                companyNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowRepresentativeName"));
                companyNameLabel.LineBreakMode = LineBreakMode.WordWrap;
                companyNameLabel.Style = (Style)GetStaticResource("LabelSecondary", companyNameLabel, companyRow, root);
                companyNameLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
                companyRow.Children.Add(companyNameLabel);

                global::Xamarin.Forms.Label paymentMethodLabel = new global::Xamarin.Forms.Label();
                paymentMethodLabel.Padding = new Thickness(8, 0, 0, 0);
                paymentMethodLabel.AutomationId = "textPaymentMethod";
                paymentMethodLabel.FontSize = 10;
                paymentMethodLabel.HorizontalOptions = LayoutOptions.End;
                paymentMethodLabel.MinimumWidthRequest = 120;
                paymentMethodLabel.Style = (Style)GetStaticResource("LabelSecondary", paymentMethodLabel, companyRow, root);
                paymentMethodLabel.SetBinding(Label.TextProperty, new Binding("PaymentMethod.Name"));
                companyRow.Children.Add(paymentMethodLabel);
                root.Children.Add(companyRow);

                global::Xamarin.Forms.StackLayout representativeRow = new global::Xamarin.Forms.StackLayout();
                representativeRow.Orientation = StackOrientation.Horizontal;
                representativeRow.Spacing = 0;

                global::Xamarin.Forms.Label representativeLabel = new global::Xamarin.Forms.Label();
                representativeLabel.Padding = new Thickness(0, 0, 10, 0);
                representativeLabel.AutomationId = "textRepresentative";
                representativeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                representativeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldShowRepresentativeName"));
                representativeLabel.Style = (Style)GetStaticResource("LabelSecondary", representativeLabel, representativeRow, root);
                representativeLabel.SetBinding(Label.TextProperty, new Binding("RepresentativeName"));
                representativeRow.Children.Add(representativeLabel);

                global::Xamarin.Forms.Label amountLabel = new global::Xamarin.Forms.Label();
                amountLabel.Margin = new Thickness(0, 0, 0, 5);
                amountLabel.Padding = new Thickness(8, 0, 0, 0);
                amountLabel.SetValue(global::MvvmCross.Forms.Bindings.Bi.ndProperty, "Text Currency(Total, CurrencySymbol)");
                amountLabel.AutomationId = "textPaymentAmount";
                amountLabel.HorizontalOptions = LayoutOptions.End;
                amountLabel.MinimumWidthRequest = 200;
                amountLabel.Style = (Style)GetStaticResource("LabelPrice", amountLabel, representativeRow, root);
                representativeRow.Children.Add(amountLabel);
                root.Children.Add(representativeRow);

                global::Xamarin.Forms.BoxView separator = new global::Xamarin.Forms.BoxView();
                separator.Style = (Style)GetStaticResource("Separator", separator, root);
                root.Children.Add(separator);
                return root;
            }

            private object GetStaticResource(string key, params object[] elements) {
                foreach (object element in elements.Concat(parentValues ?? new object[0])) {
                    if (element is VisualElement visualElement && visualElement.Resources.TryGetValue(key, out object elementResource)) {
                        return elementResource;
                    }
                    if (element is Application application && application.Resources.TryGetValue(key, out object applicationResource)) {
                        return applicationResource;
                    }
                    if (element is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object dictionaryResource)) {
                        return dictionaryResource;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object currentResource)) {
                    return currentResource;
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
