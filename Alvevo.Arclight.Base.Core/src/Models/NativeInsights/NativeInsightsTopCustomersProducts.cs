/*
 * Maps ranked lists of top customers or top products from JSON. NativeInsightsTopCustomersProducts
 * carries a list's type, year and month along with its items. Each
 * NativeInsightsTopCustomerProductItem is also a LiteDB record, keyed by its Seq value, and
 * carries a growth state and a growth text. One item type serves both kinds of list: ItemName
 * exposes whichever of the customer name or the product name is filled.
 */
using System;
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsights
{
    [LiteDbCollectionName("nicp")]
    public class NativeInsightsTopCustomerProductItem : ILiteObject
    {
        /// <summary>
        /// These are the growth state texts. GrowthState starts as None, so an item whose JSON has
        /// no State key still has a value.
        /// </summary>
        public const string IncreaseGrowthState = "Increase";
        public const string DecreaseGrowthState = "Decrease";
        public const string RemainGrowthState = "Remain";
        public const string NoneGrowthState = "None";

        [JsonProperty("Seq")]
        [BsonId(autoId: false)]
        public int Id { get; set; }

        [JsonProperty("State")]
        public string GrowthState { get; set; } = NoneGrowthState;

        /// <summary>
        /// These properties are private, but [JsonProperty] still lets Newtonsoft read them from
        /// JSON.
        /// </summary>
        [JsonProperty("Customer")]
        private string CustomerName { get; set; }

        [JsonProperty("Product")]
        private string ProductName { get; set; }

        [JsonProperty("Sales_Amt")]
        public decimal SalesAmount { get; set; }

        [JsonProperty("Growth")]
        public string GrowthValue { get; set; }

        /// <summary>
        /// Returns the customer name when it is non-empty; otherwise it returns the product name,
        /// which may be null.
        /// </summary>
        public string ItemName
        {
            get
            {
                if (!String.IsNullOrEmpty(CustomerName))
                    return CustomerName;
                return ProductName;
            }
            // Writes only CustomerName, which then takes precedence over any product name.
            private set
            {
                CustomerName = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }

    public class NativeInsightsTopCustomersProducts
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("year")]
        public string NativeInsightsTopCustomersYear { get; set; }

        [JsonProperty("month")]
        public decimal NativeInsightsTopCustomersMonth { get; set; }

        [JsonProperty("value")]
        public IList<NativeInsightsTopCustomerProductItem> Items { get; set; }
    }
}
