/*
 * Discount at a numbered level, with a name, type, value and category, convertible to and from
 * WpDiscount.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class Discount
    {
        #region Properties
        public int Level { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public decimal Value { get; set; }
        public string DiscountCategory { get; set; }
        public bool IsFromCoupon { get; set; }
        public CouponItemViewModel Coupon { get; set; }
        #endregion

        #region Constructors
        public Discount(int level, string name, string type, decimal value)
        {
            Level = level;
            Name = name;
            Type = type;
            Value = value;
        }

        public Discount()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// IsFromCoupon and Coupon are not carried across, so a round trip through WpDiscount drops
        /// them.
        /// </summary>
        public WpDiscount ToWpDiscount() => new WpDiscount
        {
            Level = Level,
            Name = Name,
            Type = Type,
            Value = Value,
            DiscountCategory = DiscountCategory
        };

        /// <summary>
        /// The argument must not be null; the result has IsFromCoupon false and Coupon null.
        /// </summary>
        public static Discount FromWpDiscount(WpDiscount discount) => new Discount
        {
            Level = discount.Level,
            Name = discount.Name,
            Type = discount.Type,
            Value = discount.Value,
            DiscountCategory = discount.DiscountCategory
        };
        #endregion
    }
}
