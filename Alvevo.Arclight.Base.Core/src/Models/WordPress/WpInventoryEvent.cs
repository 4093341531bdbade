/*
 * Stores inventory events in the LiteDB collection "wie" and reads them from JSON, where counts
 * and ids arrive as strings. The typed getters parse those strings again on every access instead
 * of keeping numbers. Id is excluded from JSON and nothing here assigns it, so it has to be set
 * separately, for example from GenerateUniqueId.
 */
using System;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionNameV2("wie")]
    public class WpInventoryEvent : ILiteObject
    {
        public const string LossAction = "Loss";
        public const string OverAction = "Over";

        public const string StockInAction = "StockIn";

        /// <summary>
        /// autoId is off, so LiteDB will not generate this key.
        /// </summary>
        [BsonId(false)]
        [JsonIgnore]
        public string Id { get; set; }

        public string GenerateUniqueId()
        {
            // Two events with the same timestamp, action, branch and product produce the same key,
            // and the timestamp text follows the current culture's DateTime format.
            return $"{Timestamp.ToString()}_{Action}_{BranchIdString}_{ProductIdString}";
        }

        [JsonIgnore]
        public object LiteDbId => Id;

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("number")]
        public string NumberString { get; set; }

        [JsonIgnore]
        public int Number
        {
            get
            {
                return IntUtil.ParseOrDefault(NumberString, 0);
            }
        }

        [JsonProperty("physical_action")]
        public string PhysicalAction { get; set; }

        [JsonProperty("physical_number")]
        public string PhysicalNumberString { get; set; }

        [JsonIgnore]
        public int PhysicalNumber
        {
            get
            {
                // The cast truncates toward zero, so a parsed 2.7 becomes 2 and -2.7 becomes -2.
                return (int)DecimalUtil.Parse(PhysicalNumberString);
            }
        }

        [JsonProperty("branch_id")]
        public string BranchIdString { get; set; }

        [JsonIgnore]
        public int BranchId
        {
            get
            {
                return IntUtil.ParseOrDefault(BranchIdString, 0);
            }
        }

        [JsonProperty("product_id")]
        public string ProductIdString { get; set; }

        [JsonIgnore]
        public int ProductId
        {
            get
            {
                return IntUtil.ParseOrDefault(ProductIdString, 0);
            }
        }

        [JsonProperty("batch_id")]
        public string BatchId { get; set; }
        [JsonProperty("group")]
        public string Group { get; set; }
        [JsonProperty("remark")]
        public string Remark { get; set; }

        /// <summary>
        /// Field names come from nameof, so renaming Timestamp, Action or BranchIdString also
        /// changes the indexed field names.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(Timestamp), false),
                new LiteIndex(nameof(Action), false),
                new LiteIndex(nameof(BranchIdString), false)
            };
        }
    }
}
