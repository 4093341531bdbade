/*
 * Represents a branch loaded from WordPress post data and stored in the LiteDB collection "wpb".
 * It carries opening times, closure days, coordinates and a location code. The other properties
 * derive from these: a display name, a checkout flag parsed from a postmeta string, and an
 * opening-hours text built from app resources. The JsonIgnore and BsonIgnore markers keep those
 * derived values out of serialisation.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress;

using global::Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using global::Alvevo.Arclight.Base.Core.Resources;
using global::Alvevo.SharedLibrary.Models.Attributes;
using global::Alvevo.SharedLibrary.Models.Database;
using Humanizer;
using LiteDB;
using Newtonsoft.Json;
using System.Linq;

[LiteDbCollectionName("wpb")]
public class WpBranch : ILiteObject, IRawMaterialMeta
{
	[JsonPropertyAttribute("_user_id")]
	public int? CustomerId { get; set; }

	/// <summary>
	/// BsonId(false) turns off automatic id generation, so the stored key is the post ID that comes
	/// from JSON.
	/// </summary>
	[BsonId(false)]
	[JsonPropertyAttribute("ID")]
	public int Id { get; set; }

	[JsonPropertyAttribute("post_title")]
	public string Name { get; set; }

	[JsonPropertyAttribute("_clicknpick_branch_from")]
	public string OpensAt { get; set; }

	[JsonPropertyAttribute("_clicknpick_branch_to")]
	public string ClosesAt { get; set; }

	[JsonPropertyAttribute("_clicknpick_branches_vacations")]
	public string[] ClosesOn { get; set; }

	[JsonPropertyAttribute("_clicknpick_branches_location_latitude")]
	public float Latitude { get; set; }

	[JsonPropertyAttribute("_clicknpick_branches_location_longitude")]
	public float Longitude { get; set; }

    /// <summary>
    /// Shows "[LC01] Main" when a location code is present and just the name otherwise.
    /// </summary>
    public override string ToString() => !string.IsNullOrWhiteSpace(this.LocationCode) ? $"[{this.LocationCode}] {this.Name}" : this.Name;

	[JsonPropertyAttribute("_alvevo_location_code")]
	public string LocationCode { get; set; }

	#region Calculated / Tracking Properties
	[JsonIgnore]
	[BsonIgnore]
	public bool ShowAtCheckout => ShowAtCheckoutString == "yes";

	[JsonIgnore]
	[BsonIgnore]
	public string OpeningHours
	{
		get
		{
			// Gives the time range on the first line, for example "08:00 - 17:00". The second line
			// holds either the daily-opening text or the closed days, each passed through
			// Humanizer's Dehumanize and joined with ", ".
			var returnString = $"{OpensAt} - {ClosesAt}\n";
			if (ClosesOn == null || ClosesOn.Length == 0)
			{
				returnString += AppResource.OpensDaily;
			}
			else
			{
				var daysClosed = string.Join(", ", ClosesOn.Select(dayOfWeek => dayOfWeek.Dehumanize()));
				returnString += string.Format(AppResource.ClosesOn, daysClosed);
			}
			return returnString;
		}
	}

	[JsonIgnore]
	public object LiteDbId => Id;
	[BsonIgnore]
	[JsonIgnore]
	public string Code
	{
		get => LocationCode;
		set => LocationCode = value;
	}

	/// <summary>
	/// Declares no extra LiteDB indexes for this collection.
	/// </summary>
	public LiteIndex[] GetIndexes()
	{
		return null;
	}

	#endregion

	#region Keys for postmeta
	[JsonPropertyAttribute("_alvevo_show_at_checkout")]
	public string ShowAtCheckoutString { get; set; } = string.Empty;
	#endregion
}
