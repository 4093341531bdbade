/*
 * A visibility rule, read from JSON, that shows or hides a product, or a price tag, for a user. It
 * is stored in LiteDB collection "wpv" and keyed by Id. The schedule window, group tag, update
 * time, rep-role flag, default visibility and priority are set locally and never read from JSON.
 */
using Alvevo.SharedLibrary.Models;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpv")]
    public class WpProductVisibility: IPriceBookItem, ILiteObject
    {
		/// <summary>
		/// autoId is false, so LiteDB will not generate keys. Id must be set before insert, and
		/// rows with the same Id share one key.
		/// </summary>
		[BsonIdAttribute(autoId: false)]
		[JsonProperty("id")]
		public int Id { get; set; }

        [JsonProperty("product_id")]
        public int? ProductId { get; set; }

        [JsonProperty("price_tag")]
        public string PriceTag { get; set; }

        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

        [JsonIgnore]
        public int? GroupTagId { get; set; }

        [JsonIgnore]
        public object LiteDbId => this.Id;

        public LiteIndex[] GetIndexes() => null;

        /// <summary>
        /// These bound the period the rule applies to. Both are optional and are not taken from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public DateTime? StartsAt { get; set; }

		[JsonIgnore]
        public DateTime? EndsAt { get; set; }

        [JsonIgnore]
        public DateTime UpdatedAt { get; set; }

		/// <summary>
		/// True if this is a default visibility setting of this rep role and product.
		/// </summary>
		[JsonIgnore]
		public bool IsRepRole { get; set; }

		/// <summary>
		/// New instances start as visible by default.
		/// </summary>
		[JsonIgnore]
		public bool DefaultVisibility { get; set; } = true;

		/// <summary>
		/// 1: Highest Priority
		/// </summary>
		[JsonIgnore]
		public int Priority { get; set; } = 1;
	}
}
