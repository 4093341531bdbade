/*
 * Blocks documents whose standalone lines belong to different product split groups, when the
 * ordering setting enables it. A standalone line is neither a composite or bundle parent nor a
 * child, and every other line is ignored throughout. Validate first decides pass or fail from the
 * first standalone line's split group, and only on failure builds a message listing each split
 * group with its SKUs.
 */
#region    <<< USING >>>

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

#endregion

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class ProductSplitGroupValidator : ITransactionValidator
    {
        #region  <<< PRIVATE READONLY FIELDS  >>>

        private readonly ISettingsService _settings;

        #endregion  <<< PRIVATE READONLY FIELDS  >>>

        #region  <<< CONSTRUCTOR >>>

        public ProductSplitGroupValidator(ISettingsService settings)
        {
            _settings = settings;
        }

        #endregion  <<< CONSTRUCTOR >>>

        #region <<< PUBLlC METHODS >>>

        public bool ShouldRun(WpOrder order, string cartName)
        {
            return _settings.CloudSettings.Ordering.BlockDocumentWithMultipleSplitGroups;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // A null order or an order with no lines passes with an empty message.
            if (order == null || order.LineItems.IsNullOrEmpty())
            {
                return new ValidatorResult(false, string.Empty);
            }

            // Orders made only of composite or bundle parts also pass, which keeps the
            // FirstOrDefault below from returning null.
            if (order.LineItems.Count(i => !i.IsCompositeParent && !i.IsBundleParent && !i.IsCompositeChild && !i.IsBundleChild) < 1)
            {
                return new ValidatorResult(false, string.Empty);
            }

            var firstProductSplitGroup = order.LineItems.FirstOrDefault(i => !i.IsCompositeParent && !i.IsBundleParent && !i.IsCompositeChild && !i.IsBundleChild).Product.SplitGroup;
            // If the first standalone line has a group, the order fails when another standalone
            // line's non-null group does not contain it as a substring: a first group A with
            // another B fails, while AB passes. If the first line has no group, any standalone
            // line with a group fails. Lines with a null group never cause failure here.
            var isValidationFail = firstProductSplitGroup != null ? order.LineItems.Any(i => i.Product.SplitGroup != null && !i.Product.SplitGroup.Contains(firstProductSplitGroup) && (!i.IsCompositeParent && !i.IsBundleParent && !i.IsCompositeChild && !i.IsBundleChild)) : order.LineItems.Any(i => i.Product.SplitGroup != null && (!i.IsCompositeParent && !i.IsBundleParent && !i.IsCompositeChild && !i.IsBundleChild));

            if (!isValidationFail)
            {
                return new ValidatorResult(isValidationFail, string.Empty);
            }

            var splitGroupDictionary = new Dictionary<string, IList<string>>();

            foreach (var cartItem in order.LineItems)
            {
                if (cartItem.IsCompositeParent || cartItem.IsBundleParent || cartItem.IsCompositeChild || cartItem.IsBundleChild)
                {
                    continue;
                }

                // Lines with no split group are listed under the AppResource.Empty label.
                var key = string.IsNullOrEmpty(cartItem.Product.SplitGroup) ? AppResource.Empty : cartItem.Product.SplitGroup;

                var productSku = cartItem.Product.Sku;

                if (!splitGroupDictionary.IsNullOrEmpty()  && splitGroupDictionary.ContainsKey(key))
                {
                    var value = splitGroupDictionary[key];
                    // A SKU is skipped when an existing entry in the group already contains it as
                    // a substring, so repeated SKUs appear only once per group.
                    if (value.IsNullOrEmpty() || value.Any(i => i.Contains(productSku)) != true)
                    {
                        splitGroupDictionary[key].Add(productSku);
                    }
                }
                else
                {
                    splitGroupDictionary.Add(key, new List<string> { productSku });
                }
            }

            var errorMessageList = new StringBuilder();
            errorMessageList.AppendLine(AppResource.ProductSplitGroupErrorMessage);
            // Each group is written after a blank line as its key followed by its SKUs sorted in
            // string order, with groups in dictionary enumeration order.
            foreach (var item in splitGroupDictionary)
            {
                errorMessageList.AppendLine(string.Empty);
                errorMessageList.AppendLine(item.Key);
                if (!item.Value.IsNullOrEmpty())
                {
                    foreach (var i in item.Value.OrderBy(i => i).ToList())
                    {
                        errorMessageList.AppendLine(i);
                    }
                }
            }          
            return new ValidatorResult(isValidationFail, errorMessageList.ToString());
        }

        #endregion <<< PUBLlC METHODS >>>
    }
}
