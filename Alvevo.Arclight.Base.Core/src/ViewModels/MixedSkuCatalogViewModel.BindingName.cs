/*
 * Holds the view model's change-notification names as constants in one nested class, so a
 * notification can name BindingName.X instead of repeating a string literal.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class MixedSkuCatalogViewModel
    {
        /// <summary>
        /// Names of the bound properties this view model raises change notifications for; each
        /// constant is the property name itself.
        /// </summary>
        private static class BindingName
        {
            /// <summary>
            /// Inside BindingName each nameof resolves to the constant being declared, not to the
            /// view-model member, so the compiler checks nothing against the view model; renaming a
            /// property means renaming its constant too, or the change is raised under a name no
            /// binding listens for.
            /// </summary>
            public const string AddSelectedItemToCartCommand = nameof(AddSelectedItemToCartCommand);
            public const string AppliedVolumePricingItem = nameof(AppliedVolumePricingItem);
            /// <summary>
            /// The value and its String form are separate names, so a change has to be raised for
            /// each one that is bound.
            /// </summary>
            public const string ConditionValueToGetDiscount = nameof(ConditionValueToGetDiscount);
            public const string ConditionValueToGetDiscountString = nameof(ConditionValueToGetDiscountString);
            public const string CurrentAppliedVolumePricingItem = nameof(CurrentAppliedVolumePricingItem);
            public const string IsAppliedVolumePricingItemEligible = nameof(IsAppliedVolumePricingItemEligible);
            public const string MixedSkuVolumePricingRules = nameof(MixedSkuVolumePricingRules);
            public const string NextTierVolumePricingItem = nameof(NextTierVolumePricingItem);
            public const string ProductTradeAgreementAllVolumePricings = nameof(ProductTradeAgreementAllVolumePricings);
            public const string RemainingConditionValueToGetDiscount = nameof(RemainingConditionValueToGetDiscount);
            public const string RemainingConditionValueToGetDiscountString = nameof(RemainingConditionValueToGetDiscountString);
            public const string TotalDiscountPercentage = nameof(TotalDiscountPercentage);
            public const string TotalDiscountString = nameof(TotalDiscountString);
        }
    }
}
