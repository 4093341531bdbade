/*
 * Holds a product or product-group rule with a price tag, must-sell, purchase limit and minimum
 * stock settings, plus documents and trade agreement prices. It is stored in a LiteDB collection
 * and serialized with Newtonsoft.Json. Purchase limits repeat on an interval built from
 * IntervalUnit and IntervalValue and counted from StartDate. GetPurchaseLimitResetRemainingDays
 * turns that interval into the number of days left until the next reset.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("pp")]
    public class PersonalizedProduct : IPriceBookItem, ILiteObject
    {
        /// <summary>
        /// These three strings are the IntervalUnit values GetPurchaseLimitResetRemainingDays
        /// recognises; any other value leaves the reset date at StartDate.
        /// </summary>
        public const string DayIntervalValue = "day";
        public const string WeekIntervalValue = "week";
        public const string MonthIntervalValue = "month";

        [LiteDB.BsonId(false)]
        public string Id { get; set; }

        /// <summary>
        /// Lookup key: ProductId when set, otherwise GroupTagId, and 0 when neither is set;
        /// BsonIgnore keeps it out of the stored document.
        /// </summary>
        [LiteDB.BsonIgnore]
        public int EffectiveId => ProductId ?? GroupTagId.GetValueOrDefault();

        public int? ProductId { get; set; }

        public int? GroupTagId { get; set; }

        public int Priority { get; set; }

        public int? UserId { get; set; }

        public string PriceTag { get; set; }

        public bool IsMustSell { get; set; }

        public bool IsMixedGroup { get; set; }

        public bool IsPurchaseLimit { get; set; }

        public bool IsMinimumStockHolding { get; set; }

        public IList<WpDocument> Documents { get; set; }

        public IList<WpTradeAgreementPrice> TradeAgreementPrices { get; set; }

        public string IntervalUnit { get; set; }

        public int IntervalValue { get; set; }

        public string PurchaseLimitValueMode { get; set; }

        public decimal PurchaseLimitValue { get; set; }

        public decimal MinimumStockHoldingValue { get; set; }

        public WpProductPurchaseLimit CurrentPurchasedValues { get; set; }

        public int TradeAgreementSubruleId { get; set; }

        /// <summary>
        /// JsonIgnore keeps the dates out of JSON, but they carry no BsonIgnore, so LiteDB still
        /// stores them.
        /// </summary>
        [JsonIgnore]
        public DateTime? StartDate { get; set; }

        [JsonIgnore]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Returns null without a StartDate; otherwise it steps forward from StartDate one interval
        /// at a time until the reset date is today or later. Example: unit "day", value 7, start on
        /// day 1, today day 10 gives 8, then 15, and 15 − 10 = 5 plus 1 = 6.
        /// </summary>
        public decimal? GetPurchaseLimitResetRemainingDays()
        {
            if (!StartDate.HasValue)
            {
                return null;
            }

            var currentDate = DateTime.Now.Date;
            var resetDate = StartDate.Value;
            // Each do-while advances at least once, so a StartDate later than today still moves
            // forward by one interval.
            switch (IntervalUnit)
            {
                case DayIntervalValue:
                    do
                    {
                        resetDate = resetDate.AddDays(IntervalValue);
                    }
                    while (currentDate > resetDate);

                    break;
                case WeekIntervalValue:
                    do
                    {
                        resetDate = resetDate.AddDays(IntervalValue * 7);
                    }
                    while (currentDate > resetDate);

                    break;
                case MonthIntervalValue:
                    do
                    {
                        resetDate = resetDate.AddMonths(IntervalValue);
                    }
                    while (currentDate > resetDate);

                    break;
            }

            // TimeSpan.Days truncates toward zero, and the +1 counts the reset day itself, so a
            // reset due today returns 1.
            var daysDifference = resetDate - currentDate;
            return daysDifference.Days + 1;
        }

        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
