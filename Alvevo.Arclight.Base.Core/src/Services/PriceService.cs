/*
 * Reads the custom discount settings from the cloud settings document and turns them into
 * line-item view models or into Discount objects for a product. A product's percentage or amount
 * selects which configured line-item discount supplies the level and name. A percentage of exactly
 * 100 goes to the free-of-charge path, which returns a 100 percent discount tagged "Foc". Missing
 * settings fall back to a default-constructed model or an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services;

public class PriceService : IPriceService
{
    private readonly ISettingsService _settings;
    /// <summary>
    /// Decimal equality ignores scale, so a percentage of 100.00 also matches this value.
    /// </summary>
    private readonly decimal hundredPercentDiscount = new(100);

    public PriceService(ISettingsService settings)
    {
        _settings = settings;
    }

    public bool IsCustomDiscountEnabled()
    {
        return GetCustomDiscount().IsEnabled;
    }

    public CustomDiscountModel GetCustomDiscount()
    {
        return _settings.CloudSettings.SettingsDocument?.CustomDiscount ?? new CustomDiscountModel();
    }

    public IList<LineItemDiscountItemViewModel> GetCustomLineItemDiscounts()
    {
        var lineItemDiscounts = _settings.CloudSettings.SettingsDocument?.CustomDiscount?.LineItemDiscounts ?? new List<LineItemDiscountModel>();

        var result = new List<LineItemDiscountItemViewModel>();

        foreach (var lineItemDiscount in lineItemDiscounts)
        {
            var lineItemDiscountItem = new LineItemDiscountItemViewModel(lineItemDiscount, _settings.CurrencySymbol);
            ValidateFoc(lineItemDiscountItem);
            result.Add(lineItemDiscountItem);
        }

        return result;
    }

    private void ValidateFoc(LineItemDiscountItemViewModel lineItemDiscountItem)
    {
        // Free-of-charge entries reach the list with both selection options off and their value
        // set to 0.
        if (lineItemDiscountItem.IsFoc)
        {
            lineItemDiscountItem.SelectPercentageDiscountEnable = false;
            lineItemDiscountItem.SelectAbsoluteDiscountEnable = false;
            lineItemDiscountItem.DiscountValue = 0;
        }
    }

    public Discount GetCustomDiscountBasedOnName(decimal? productDiscountPercentage = default, decimal? productDiscountAmount = default)
    {
        decimal discountValue = default;

        var customDiscount = GetCustomDiscount();

        if (!customDiscount.IsEnabled)
        {
            return null;
        }

        if (customDiscount == null)
        {
            return null;
        }

        // A comparison with a null nullable is false, so null, zero and negative inputs all leave
        // discountValue at 0, and the method returns null. If both inputs are positive, the amount
        // supplies the value while the percentage still picks the type and line-item id:
        // percentage 10 with amount 5 gives a "percentage" discount of 5.
        if (productDiscountPercentage > default(decimal))
        {
            discountValue = productDiscountPercentage.GetValueOrDefault();
        }

        if (productDiscountAmount > default(decimal))
        {
            discountValue = productDiscountAmount.GetValueOrDefault();
        }

        if (discountValue == default)
        {
            return null;
        }

        var lineItemDiscounts = customDiscount.LineItemDiscounts;

        if (lineItemDiscounts.IsNullOrEmpty())
        {
            return null;
        }

        // Percentage 100 comes here even when an amount is also given, and that amount is then not
        // used.
        if (productDiscountPercentage > 0 && productDiscountPercentage == hundredPercentDiscount)
        {
            return GetFreeOfChargeDiscount(productDiscountPercentage: productDiscountPercentage, isFreeOfChargeProductChecked: true);
        }

        var applySingleDiscountToLineItemId = productDiscountPercentage > default(decimal) ? customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId : customDiscount.ApplySingleAbsoluteDiscountToLineItemDiscountId;
        var discountType = productDiscountPercentage > default(decimal) ? "percentage" : "unit";

        // If no entry matches the configured id, the result keeps the type and value but has level
        // 0 and an empty name.
        var discount = lineItemDiscounts.FirstOrDefault(i => i.Id == applySingleDiscountToLineItemId);

        if (discount != null)
        {
            return new Discount(discount.Level, discount.Name, discountType, discountValue);
        }

        return new Discount(0, string.Empty, discountType, discountValue);
    }

    public Discount GetFreeOfChargeDiscount(decimal? productDiscountPercentage = default, bool isFreeOfChargeProductChecked = false)
    {
        var customDiscount = GetCustomDiscount();

        if (!customDiscount.IsEnabled)
        {
            return null;
        }

        if (customDiscount == null)
        {
            return null;
        }

        // When the product is flagged free-of-charge, the percentage must be exactly 100. When the
        // flag is false, this check is skipped and the percentage is ignored.
        if (isFreeOfChargeProductChecked)
        {
            if (productDiscountPercentage != hundredPercentDiscount)
            {
                return null;
            }
        }

        var lineItemDiscounts = customDiscount.LineItemDiscounts;

        if (lineItemDiscounts.IsNullOrEmpty())
        {
            return null;
        }

        // Entries are preferred in this order: the first flagged IsFoc, then the one whose id
        // matches the single percentage discount setting, then a blank entry with level 0. Each
        // result carries value 100 and category "Foc".
        var focDiscount = lineItemDiscounts.FirstOrDefault(i => i.IsFoc);

        if (focDiscount != null)
        {
            return new Discount(focDiscount.Level, focDiscount.Name, type: "percentage", value: hundredPercentDiscount)
            {
                DiscountCategory = "Foc"
            };
        }

        var applySinglePercentageDiscount = customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId;

        var discount = lineItemDiscounts.FirstOrDefault(i => i.Id == applySinglePercentageDiscount);

        if (discount != null)
        {
            return new Discount(discount.Level, discount.Name, type: "percentage", value: hundredPercentDiscount)
            {
                DiscountCategory = "Foc"
            };
        }

        return new Discount(0, string.Empty, type: "percentage", value: hundredPercentDiscount)
        {
            DiscountCategory = "Foc"
        };
    }

    public void AnnotateFreeOfChargeDiscount(IList<Discount> discount, decimal? productDiscountPercentage = default, bool isFreeOfChargeProductChecked = false)
    {
        // Leaves the list untouched when custom discounts are off or no free-of-charge discount
        // applies.
        if (!IsCustomDiscountEnabled())
        {
            return;
        }

        var focDiscount = GetFreeOfChargeDiscount(productDiscountPercentage, isFreeOfChargeProductChecked);
        if (focDiscount == null)
        {
            return;
        }

        // The replacement list is local to this method, so a null input list never gets
        // the discount back to the caller.
        if (discount == null)
        {
            discount = new List<Discount>();
        }

        // Each call appends another entry; nothing here checks whether the list already holds a
        // "Foc" discount.
        discount.Add(focDiscount);
    }
}
