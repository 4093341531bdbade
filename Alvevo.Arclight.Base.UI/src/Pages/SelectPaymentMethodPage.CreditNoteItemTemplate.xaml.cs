/*
 * Builds in code the visual for one credit note entry: a styled separator above a horizontal row
 * holding a selection checkbox, the document number and the outstanding amount. Each control binds
 * by property name to DocumentItemViewModel members. No binding source is set, so the values come
 * from whatever binding context the returned view inherits. Styles are applied as dynamic
 * resources by key.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Renderers;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPaymentMethodPage : BaseContentPage<SelectPaymentMethodViewModel>
    {
        private sealed partial class CreditNoteItemTemplate
        {
            /// <summary>
            /// Creates a new control tree on each call and returns its root as object, so each
            /// entry gets its own controls rather than shared instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Spacing = 0
                };

                var separator = new BoxView
                {
                    Margin = new Thickness(0)
                };
                // A dynamic resource lookup applies the style found under this key at runtime, and
                // the view picks up the new style if the resource is replaced later.
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                root.Children.Add(separator);

                var row = new StackLayout
                {
                    Padding = new Thickness(0, 8),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };

                var checkBox = new SfCheckBox
                {
                    AutomationId = "checkboxSelectCreditNote"
                };
                // Ties the checked state to IsSelected on the item's binding context.
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(DocumentItemViewModel.IsSelected));
                checkBox.IsEnabled = true;
                row.Children.Add(checkBox);

                var documentNumberLabel = new Label
                {
                    AutomationId = "textCreditNoteDocumentNumber",
                    FontSize = 14
                };
                documentNumberLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                documentNumberLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.DocumentNumber));
                documentNumberLabel.VerticalTextAlignment = TextAlignment.Center;
                row.Children.Add(documentNumberLabel);

                var amountLabel = new PriceLabel
                {
                    AutomationId = "textCreditNoteAmount"
                };
                amountLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(DocumentItemViewModel.CurrencySymbol));
                // EndAndExpand lets the amount take the row's leftover width and sit at its right
                // edge, after the checkbox and number.
                amountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                amountLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondaryBold");
                // The outstanding amount feeds the tax-exclusive price, shown together with the
                // currency symbol bound above.
                amountLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(DocumentItemViewModel.OutstandingAmount));
                amountLabel.VerticalTextAlignment = TextAlignment.Center;
                row.Children.Add(amountLabel);

                root.Children.Add(row);
                return root;
            }
        }
    }
}
