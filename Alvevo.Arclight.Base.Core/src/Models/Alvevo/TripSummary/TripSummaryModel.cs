using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
	/// <summary>
	/// Stored in the LiteDB collection "tsm".
	/// </summary>
	[LiteDbCollectionNameV2("tsm")]
	public class TripSummaryModel : ILiteObject
	{
		public TripSummaryModel()
		{
		}

		// This is the Primary Key created from unique TripSummaryModel ID that prevents duplicates in data
		// LiteDB uses this internally
		[LiteDB.BsonId]
		[JsonProperty("id")] // Required properties to serialize for API (Must be int)
		public int Id { get; set; }

		public string TripID { get; set; }						// Output to UI
		public DateTime StartTripDateTime { get; set; }			// Output to UI
		public DateTime? EndTripDateTime { get; set; }			// Output to UI
		public string Status { get; set; }
		public string StatusColor { get; set; }
		/// <summary>
		/// Login username of the user who created the record.
		/// </summary>
		public string CreatedBy { get; set; }					// Contains the username whom we used to login
		public string CurrencySymbol { get; set; }              // Contains the currency symbol
		public decimal TotalTripAmount { get; set; }			// Pulled from TripAmount API Response, Output to UI
		public IList<WpOrder> TripSummaryOrder { get; set; }
		
		/// <summary>
		/// Dummy properties needed for LiteDB
		/// converting this into a NonSerialized variable
		/// </summary>
		public object LiteDbId => Id;

		public LiteIndex[] GetIndexes()
		{
			// Returning null means no secondary indexes are declared.
			return null;
		}
	}
}
