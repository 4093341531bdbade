/*
 * Maps the data a task carries as JSON. General fields are notes and attachments. Task-specific
 * fields include stock availability, share of shelf, a linked order, document or stock count
 * event, location, rule, question answers and line items. WpTaskDataBackwardCompatibility binds
 * six of the same keys, from notes to stock_count_event_id, without document_id. GetDocumentId
 * prefers OrderId, then DocumentId, then 0: OrderId 12 with DocumentId 30 gives 12, DocumentId 30
 * alone gives 30, and neither gives 0.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpTaskData
    {
        // General field(s)
        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("attachments")]
        public IList<WpTaskDataImage> Images { get; set; }

        // Task-specific field(s)
        [JsonProperty("stock_availability")]
        public IList<WpTaskDataStockAvailability> StockAvailability { get; set; }

        [JsonProperty("stock_share_of_shelf")]
        public WpTaskDataStockShareOfShelf StockShareOfShelf { get; set; }

        [JsonProperty("order_id")]
        public int? OrderId { get; set; }

        [JsonProperty("document_id")]
        public int? DocumentId { get; set; }

        [JsonProperty("stock_count_event_id")]
        public int? StockCountEventId { get; set; }

        /// <summary>
        /// Non-nullable, so a payload without coordinates reads as 0, 0.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("task_rule_id")]
        public int TaskRuleId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("answers")]
        public IList<WpTaskDataAnswer> Answers { get; set; }

        [JsonProperty("line_items")]
        public IList<LvTaskLineItemData> LineItems { get; set; }

        // Non-JSON properties
        [JsonIgnore]
        public int GetDocumentId => OrderId ?? DocumentId ?? default;
    }

    public class WpTaskDataAnswer
    {
        [JsonProperty("sequence")]
        public int Sequence { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("question")]
        public string Question { get; set; }

        /// <summary>
        /// Bound as object, so Json.NET gives a JToken for a JSON object or array and a plain value
        /// for a primitive.
        /// </summary>
        [JsonProperty("data")]
        public object AnswerData { get; set; }
    }

    public class WpTaskDataBackwardCompatibility
    {
        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("attachments")]
        public IList<WpTaskDataImage> Images { get; set; }

        [JsonProperty("stock_availability")]
        public IList<WpTaskDataStockAvailability> StockAvailability { get; set; }

        [JsonProperty("stock_share_of_shelf")]
        public WpTaskDataStockShareOfShelf StockShareOfShelf { get; set; }

        [JsonProperty("order_id")]
        public int? OrderId { get; set; }

        [JsonProperty("stock_count_event_id")]
        public int? StockCountEventId { get; set; }
    }

    public class WpTaskDataImage
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("url")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Local file path for the image, never part of the JSON.
        /// </summary>
        [JsonIgnore]
        public string ImageFilePath { get; set; }
    }

    public class WpTaskDataStockAvailability
    {
        /// <summary>
        /// Display name held locally; only Slug and Nnds travel in JSON.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("nnd")]
        public IList<string> Nnds { get; set; }
    }

    public class WpTaskDataStockShareOfShelf
    {
        [JsonProperty("image")]
        public WpTaskDataImage Image { get; set; }

        /// <summary>
        /// Decimal share under the key "percentage"; nothing here bounds its range.
        /// </summary>
        [JsonProperty("percentage")]
        public decimal Percentage { get; set; }
    }
}
