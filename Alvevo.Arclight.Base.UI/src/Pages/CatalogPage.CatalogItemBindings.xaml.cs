/*
 * Builds the fixed list of Xamarin.Forms bindings that the catalog page's item template consumes.
 * Each binding's path comes from nameof on CatalogItemViewModel members, so renaming one of those
 * properties updates the path instead of silently breaking it. Two paths reach from the item
 * through Parent to the parent view model's IsSelectionMode.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Catalog page.
    /// </summary>
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        #region Data Bindings

        /// <summary>
        /// Bindings of the catalog item template, in the order the template uses them.
        /// </summary>
        static BindingBase[] CreateCatalogItemBindings()
        {
            // A new array of 19 bindings is built on every call. Entries are identified by
            // position, so removing or reordering one, including one that repeats an earlier path,
            // shifts every later index. Since nameof yields only the final identifier, the dotted
            // Parent.IsSelectionMode path is assembled by interpolation. None of these bindings
            // sets a Source, so each path resolves against the target's BindingContext.
            return new BindingBase[]
            {
                #region - Price -

                new Binding(nameof(CatalogItemViewModel.ProductBaseUnitPrice)),

                #endregion

                #region - Product Weight -

                new Binding(nameof(CatalogItemViewModel.HasProductWeight)),
                new Binding(nameof(CatalogItemViewModel.ProductWeightDisplay)),
                new Binding(nameof(CatalogItemViewModel.IsFlexiComposite)),

                #endregion

                #region - Currency Symbol -

                new Binding(nameof(CatalogItemViewModel.CurrencySymbol)),

                #endregion

                #region - Redeem Point -

                new Binding(nameof(CatalogItemViewModel.IsRedeemMode)),
                new Binding(nameof(CatalogItemViewModel.IsRedeemMode)),
                new Binding(nameof(CatalogItemViewModel.RedeemPoints)),

                #endregion

                #region - Stock/Sales Operation -

                new Binding(nameof(CatalogItemViewModel.IsStockOperation)),
                new Binding(nameof(CatalogItemViewModel.IsWholesaleProduct)),

                #endregion

                #region - Attribute Option -

                new Binding(nameof(CatalogItemViewModel.IsAttributeOptionVisible)),
                new Binding(nameof(CatalogItemViewModel.SelectedVisibleAttributeOption)),
                new Binding($"{nameof(CatalogItemViewModel.Parent)}.{nameof(BaseCatalogViewModel.IsSelectionMode)}"),

                #endregion

                #region - Quantity -

                new Binding(nameof(CatalogItemViewModel.Quantity)),

                #endregion

                #region - Add to Cart Panel -

                new Binding(nameof(CatalogItemViewModel.IsWholesaleProduct)),
                new Binding(nameof(CatalogItemViewModel.AddToCartCommand)),
                new Binding(nameof(CatalogItemViewModel.AddToCartCommand)),
                new Binding($"{nameof(CatalogItemViewModel.Parent)}.{nameof(BaseCatalogViewModel.IsSelectionMode)}"),
                new Binding(nameof(CatalogItemViewModel.AddToCartIcon)),

                #endregion
            };
        }

        #endregion
    }

}
