/*
 * Connects one cart row's XAML layout to its CartItemViewModel: __InitComponentRuntime builds the
 * row from markup, and the static accessors each read or write one property of the bound item.
 * Every getter returns a pair whose second element reports whether the item was non-null, so a
 * null item yields the type's default paired with false instead of throwing. Setters write back
 * only to a non-null item, and each Source method hands back the item itself as the object that
 * owns the property. BindingScope carries a reference to the template root together with an array
 * of parent values.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    public partial class SubmissionCartItemTemplate : ContentView
    {
        /// <summary>
        /// Parses the XAML associated with SubmissionCartItemTemplate and applies it to this
        /// instance, creating the row's child views and the bindings that call the accessors below.
        /// </summary>
        private void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(SubmissionCartItemTemplate));
        }
        /// <summary>
        /// Binds to the item itself rather than to a property, so there is no null check. A null
        /// item comes back as (null, true): the flag says the path resolved, even though the value
        /// is empty.
        /// </summary>
        private static (Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel, bool) GetItem(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return (e, true);
        }
        /// <summary>
        /// Shape shared by the getters below: a non-null item gives (property value, true). For
        /// null, default((bool, bool)) gives (false, false), so only the flag can tell a real false
        /// from a missing item.
        /// </summary>
        private static (bool, bool) GetIsPackageParent(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.IsPackageParent, true);
            return default((bool, bool));
        }
        /// <summary>
        /// A null item gives (0, false). A result of 0 with true means the view model really holds
        /// index 0, so callers must check the flag rather than the number.
        /// </summary>
        private static (int, bool) GetIndexNumber(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.IndexNumber, true);
            return default((int, bool));
        }
        /// <summary>
        /// Write path of a two-way binding. The value from the view is stored on the item, and a
        /// null item silently drops the write instead of throwing.
        /// </summary>
        private static void SetIndexNumber(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, int i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.IndexNumber = i;
        }
        /// <summary>
        /// Returns the item unchanged, naming the view model itself as the object whose IndexNumber
        /// the binding reads and writes. Each later Source method has the same shape for its own
        /// property.
        /// </summary>
        private static object IndexNumberSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (bool, bool) GetHasBarcode(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.HasBarcode, true);
            return default((bool, bool));
        }
        private static object HasBarcodeSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Reference-typed result: a null item gives (null, false), while a non-null item whose
        /// Barcode is null gives (null, true). The flag is the only way to tell the two cases
        /// apart.
        /// </summary>
        private static (string, bool) GetBarcode(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.Barcode, true);
            return default((string, bool));
        }
        /// <summary>
        /// Together with GetBarcode and BarcodeSource this makes Barcode two-way. The write happens
        /// only when the item exists.
        /// </summary>
        private static void SetBarcode(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, string i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.Barcode = i;
        }
        private static object BarcodeSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Read-only accessor. ProductSku has neither a setter nor a Source method here, so values
        /// travel only from the item to the view.
        /// </summary>
        private static (string, bool) GetProductSku(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ProductSku, true);
            return default((string, bool));
        }
        private static (string, bool) GetProductDisplayName(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ProductDisplayName, true);
            return default((string, bool));
        }
        private static (string, bool) GetImageUrl(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ImageUrl, true);
            return default((string, bool));
        }
        private static (string, bool) GetUnitRedeemPointsText(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.UnitRedeemPointsText, true);
            return default((string, bool));
        }
        private static object UnitRedeemPointsTextSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (bool, bool) GetCanAddLineItemRemark(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.CanAddLineItemRemark, true);
            return default((bool, bool));
        }
        private static object CanAddLineItemRemarkSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Returns the command object itself, not the result of running it. A null item gives
        /// (null, false).
        /// </summary>
        private static (System.Windows.Input.ICommand, bool) GetToggleItemRemarkCommand(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ToggleItemRemarkCommand, true);
            return default((global::System.Windows.Input.ICommand, bool));
        }
        private static object ToggleItemRemarkCommandSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (string, bool) GetQuantityText(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.QuantityText, true);
            return default((string, bool));
        }
        private static object QuantityTextSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Reference-free bool getter. A null item gives (false, false), which reads the same as a
        /// hidden unit of measure unless the flag is checked.
        /// </summary>
        private static (bool, bool) GetIsUomVisible(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.IsUomVisible, true);
            return default((bool, bool));
        }
        private static object IsUomVisibleSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (string, bool) GetProductSelectedAttributeOption(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ProductSelectedAttributeOption, true);
            return default((string, bool));
        }
        private static (string, bool) GetTotalRewardPointsText(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.TotalRewardPointsText, true);
            return default((string, bool));
        }
        private static object TotalRewardPointsTextSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (bool, bool) GetIsItemRemarkVisible(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.IsItemRemarkVisible, true);
            return default((bool, bool));
        }
        /// <summary>
        /// Lets the view set remark visibility directly on the item. This exists alongside the
        /// ToggleItemRemarkCommand returned by GetToggleItemRemarkCommand.
        /// </summary>
        private static void SetIsItemRemarkVisible(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.IsItemRemarkVisible = i;
        }
        private static object IsItemRemarkVisibleSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Reads the same ImageUrl as GetImageUrl. GetImageUrl2, GetImageUrl3 and GetImageUrl4 each
        /// give one more binding its own accessor, and all of them return the one shared value.
        /// </summary>
        private static (string, bool) GetImageUrl2(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ImageUrl, true);
            return default((string, bool));
        }
        private static (string, bool) GetImageUrl3(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ImageUrl, true);
            return default((string, bool));
        }
        private static (string, bool) GetImageUrl4(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ImageUrl, true);
            return default((string, bool));
        }
        private static (string, bool) GetRemark(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.Remark, true);
            return default((string, bool));
        }
        /// <summary>
        /// Completes the two-way Remark binding with GetRemark and RemarkSource. Text typed in the
        /// view is stored as given, including an empty string, and nothing is stored when the item
        /// is null.
        /// </summary>
        private static void SetRemark(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, string i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.Remark = i;
        }
        private static object RemarkSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (bool, bool) GetCanEditQuantity(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.CanEditQuantity, true);
            return default((bool, bool));
        }
        private static object CanEditQuantitySource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private static (bool, bool) GetIsAttributeOptionAndUomVisible(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.IsAttributeOptionAndUomVisible, true);
            return default((bool, bool));
        }
        private static object IsAttributeOptionAndUomVisibleSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Second accessor for ProductSelectedAttributeOption. Unlike the read-only
        /// GetProductSelectedAttributeOption above, this one pairs with
        /// SetProductSelectedAttributeOption and ProductSelectedAttributeOptionSource to form a
        /// two-way binding.
        /// </summary>
        private static (string, bool) GetProductSelectedAttributeOption2(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.ProductSelectedAttributeOption, true);
            return default((string, bool));
        }
        private static void SetProductSelectedAttributeOption(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, string i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.ProductSelectedAttributeOption = i;
        }
        private static object ProductSelectedAttributeOptionSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// Quantity is a decimal, so a null item gives (0m, false). A fractional value such as 1.5
        /// is returned exactly as the item holds it.
        /// </summary>
        private static (decimal, bool) GetQuantity(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.Quantity, true);
            return default((decimal, bool));
        }
        /// <summary>
        /// Stores whatever decimal the view produces. No range check happens here, so zero or
        /// negative values reach the view model as given.
        /// </summary>
        private static void SetQuantity(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, decimal i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.Quantity = i;
        }
        private static object QuantitySource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        /// <summary>
        /// The result type is ObservableCollection&lt;CartItemViewModel&gt;, so the row's nested
        /// entries are themselves cart item view models. A null item gives (null, false).
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel>, bool) GetPackageItems(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) return (s.PackageItems, true);
            return default((global::System.Collections.ObjectModel.ObservableCollection<Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel>, bool));
        }
        /// <summary>
        /// Replaces the whole collection reference on the item rather than editing its entries.
        /// Nothing is stored when the item is null.
        /// </summary>
        private static void SetPackageItems(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e, System.Collections.ObjectModel.ObservableCollection<Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel> i) {
            Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel s = e;
            if (e != null) s.PackageItems = i;
        }
        private static object PackageItemsSource(Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel e) {
            return e;
        }
        private sealed partial class BindingScope {
            /// <summary>
            /// Holds values from enclosing levels as plain objects, so each entry must be cast back
            /// to its concrete type when read.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// The template instance this scope belongs to, giving code that holds the scope a path
            /// back to the view.
            /// </summary>
            internal SubmissionCartItemTemplate root;
        }
    }
}
