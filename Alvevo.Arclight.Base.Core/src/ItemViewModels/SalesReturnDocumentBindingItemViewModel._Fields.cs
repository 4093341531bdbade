/*
 * Keeps the string keys for this partial view model's property change notifications in one private
 * nested class. Only the view model can reach them, and a mistyped key becomes a compile error
 * instead of a silently missed update.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels;

public partial class SalesReturnDocumentBindingItemViewModel
{
    /// <summary>
    /// Names of the properties this item raises change notifications for; each constant is
    /// the property name itself.
    /// </summary>
    private static class _Fields
    {
        /// <summary>
        /// Here nameof binds to the constant being declared, not to the view model property, so the
        /// value is "BatchNumber" and does not follow a rename of the property. Renaming a property
        /// means renaming its constant too.
        /// </summary>
        public const string BatchNumber = nameof(BatchNumber);
        public const string CanAddToCart = nameof(CanAddToCart);
        public const string DocumentDate = nameof(DocumentDate);
        public const string DocumentNumber = nameof(DocumentNumber);
        public const string DocumentType = nameof(DocumentType);
        public const string HistoryItem = nameof(HistoryItem);
        public const string IsAttributeOptionEnabled = nameof(IsAttributeOptionEnabled);
        public const string IsAttributeOptionVisible = nameof(IsAttributeOptionVisible);
        public const string IsReturningBySerialNumber = nameof(IsReturningBySerialNumber);
        public const string LineItemId = nameof(LineItemId);
        public const string LineItemIndex = nameof(LineItemIndex);
        public const string LineItemUomCode = nameof(LineItemUomCode);
        public const string OrderId = nameof(OrderId);
        public const string OriginalConversionRate = nameof(OriginalConversionRate);
        public const string Product = nameof(Product);
        public const string ProductIntegrity = nameof(ProductIntegrity);
        public const string Quantity = nameof(Quantity);
        public const string RemainingQuantity = nameof(RemainingQuantity);
        public const string ReturnedQuantity = nameof(ReturnedQuantity);
        public const string SelectedVisibleAttributeOption = nameof(SelectedVisibleAttributeOption);
        public const string SerialNumber = nameof(SerialNumber);
        public const string Settings = nameof(Settings);
        public const string ShowRemainReturned = nameof(ShowRemainReturned);
        public const string Tax = nameof(Tax);
        public const string TotalPrice = nameof(TotalPrice);
        public const string TotalQuantity = nameof(TotalQuantity);
        public const string TotalQuantityToShowInUI = nameof(TotalQuantityToShowInUI);
        public const string UniqueId = nameof(UniqueId);
        public const string UnitPrice = nameof(UnitPrice);
        public const string UomConversionItems = nameof(UomConversionItems);
        public const string UseProductBaseUom = nameof(UseProductBaseUom);
        public const string VisibleAttributeOptionName = nameof(VisibleAttributeOptionName);
        /// <summary>
        /// The keys are in alphabetical order, which makes a missing one easy to spot. Two
        /// constants with the same name in this class would not compile, so a key cannot be listed
        /// twice.
        /// </summary>
        public const string VisibleAttributeOptions = nameof(VisibleAttributeOptions);
    }
}
