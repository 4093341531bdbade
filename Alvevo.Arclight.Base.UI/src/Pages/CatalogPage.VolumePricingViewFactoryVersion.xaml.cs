/*
 * Configures the catalog page's volume-pricing collection view so that each entry is shown as a
 * compact product information control bound to that entry's pricing fields. The constructor sets a
 * view factory that creates each control and a view initializer that wires its bindings to the
 * entry's data.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages;

[MvxContentPagePresentation(WrapInNavigationPage = true)]
public partial class CatalogPage : BaseContentPage<CatalogViewModel>
{
    public CatalogPage() : base()
    {
        // This must run first, because it creates the XAML-declared collection view used below.
        InitializeComponent();

        // The factory passes only its second argument to the control. Thickness(8, 8) gives each
        // control an 8-unit margin on the left and right and on the top and bottom.
        this.SaleVolumePricingCollectionView.ViewFactory = (e, p, t) => new ProductInformationControlCompact(p) { MinimumWidthRequest = 300, Margin = new Thickness(8, 8) };

        this.SaleVolumePricingCollectionView.ViewInitializer = (view, data) =>
        {
            // Views of any other type are left unbound.
            if (view is ProductInformationControlCompact productInformationControlCompact)
            {
                // Each binding path is a property name on VolumePricingItemViewModel, resolved
                // against the control's binding context.
                productInformationControlCompact.SetBinding(ProductInformationControlCompact.ConditionValueUnitStringProperty, nameof(VolumePricingItemViewModel.ConditionValueUnitString));
                productInformationControlCompact.SetBinding(ProductInformationControlCompact.CurrencySymbolProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));
                productInformationControlCompact.SetBinding(ProductInformationControlCompact.ShouldDisplayPriceInclusiveOfTaxProperty, nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax));
                productInformationControlCompact.SetBinding(ProductInformationControlCompact.TaxExclusiveUnitPriceProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));
                productInformationControlCompact.SetBinding(ProductInformationControlCompact.TaxInclusiveUnitPriceProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice));
                // The bindings are declared first, so assigning the data item here resolves all of
                // them against it.
                productInformationControlCompact.BindingContext = data;
            }
        };
    }
}
