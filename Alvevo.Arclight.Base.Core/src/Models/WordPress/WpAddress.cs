/*
 * Maps a WordPress address from JSON and turns it into display strings. The Company field can hold
 * both a company name and a registration number, so GetCompanyName and
 * GetCompanyRegistrationNumber split it around a "Reg No: " marker. The computed Latitude and
 * Longitude properties parse the raw string values, and CompanyName and CompanyRegistrationNumber
 * call the two split methods on each read. The To...String methods all build their output through
 * two private helpers. These helpers drop blank parts, so an empty field never leaves an empty
 * line or a stray comma. Equals compares a fixed subset of fields.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress;

using Newtonsoft.Json;

public class WpAddress
{
	/// <summary>
	/// Marker that separates the company name from its registration number inside Company.
	/// </summary>
	private const string RegistrationNumberString = "Reg No: ";

	[JsonIgnore]
	public string Id { get; set; }

	[JsonPropertyAttribute("first_name")]
	public string FirstName { get; set; }

	[JsonPropertyAttribute("last_name")]
	public string LastName { get; set; }

	[JsonPropertyAttribute("code")]
	public string Code { get; set; }

	[JsonPropertyAttribute("company")]
	public string Company { get; set; }

	[JsonPropertyAttribute("area")]
	public string Area { get; set; }

	[JsonPropertyAttribute("latitude")]
	public string LatitudeValue { get; set; }

	/// <summary>
	/// Parsed on every read from the string value, passing 0 as the fallback when it cannot be
	/// converted.
	/// </summary>
	public double Latitude => this.LatitudeValue.ConvertToDouble(0d);

	[JsonPropertyAttribute("longitude")]
	public string LongitudeValue { get; set; }

	public double Longitude => this.LongitudeValue.ConvertToDouble(0d);

	[JsonPropertyAttribute("phone")]
	public string Phone { get; set; }

	[JsonPropertyAttribute("email")]
	public string Email { get; set; }

	public string CompanyName => this.GetCompanyName();

	public string CompanyRegistrationNumber => this.GetCompanyRegistrationNumber();

	[JsonPropertyAttribute("address_1")]
	public string StreetAddressLine1 { get; set; }

	[JsonPropertyAttribute("address_2")]
	public string StreetAddressLine2 { get; set; }

	[JsonPropertyAttribute("city")]
	public string City { get; set; }

	[JsonPropertyAttribute("postcode")]
	public string Postcode { get; set; }

	[JsonPropertyAttribute("state")]
	public string State { get; set; }

	[JsonPropertyAttribute("country")]
	public string Country { get; set; }

	[JsonPropertyAttribute("phone_pending")]
	public string PendingPhone { get; set; }

	[JsonPropertyAttribute("default_incoterm_type")]
	public string DefaultIncotermType { get; set; }

	[JsonPropertyAttribute("default_incoterm_from")]
	public string DefaultIncotermFrom { get; set; }

	[JsonPropertyAttribute("default_incoterm_to")]
	public string DefaultIncotermTo { get; set; }

	public string GetCompanyName()
	{
		// A null Company gives a null index here, so both split methods return null for it.
		var registrationNumberStringIndex = Company?.IndexOf(RegistrationNumberString);
		if (registrationNumberStringIndex == null)
		{
			return null;
		}

		// With no marker the whole Company is the name. Otherwise the two characters before the
		// marker, such as " (", are cut along with everything after them. For "Acme (Reg No: 123)"
		// the marker is at index 6, and Remove(4) leaves "Acme". An index of exactly 1 yields no
		// name.
		var extractedCompanyName = registrationNumberStringIndex == -1
			? Company
			: registrationNumberStringIndex == 1
				? null
				: Company.Remove(registrationNumberStringIndex.Value - 2);

		// The literal text "null" is treated as missing, as are the cases above.
		return extractedCompanyName == "null" ? null : extractedCompanyName;
	}

	public string GetCompanyRegistrationNumber()
	{
		var registrationNumberStringIndex = Company?.IndexOf(RegistrationNumberString);
		if (registrationNumberStringIndex == null)
		{
			return null;
		}

		// Drops the last character, such as ")", and then everything up to the end of the marker.
		// For "Acme (Reg No: 123)" this removes 6 + 8 = 14 leading characters from "Acme (Reg No:
		// 123", which leaves "123".
		var extractedCompanyRegistrationNumber = registrationNumberStringIndex != -1 && registrationNumberStringIndex != 1
			? Company.Remove(Company.Length - 1).Remove(0, registrationNumberStringIndex.Value + RegistrationNumberString.Length)
			: null;
		return extractedCompanyRegistrationNumber == "null" ? null : extractedCompanyRegistrationNumber;
	}


	/// <summary>
	/// Trims the value and returns it with a trailing newline, or an empty string when it is blank.
	/// Composite inputs such as "{Postcode} {Country}" with both parts empty become " ", which also
	/// collapses to empty.
	/// </summary>
	private string ToLineOrEmpty(string s) => string.IsNullOrWhiteSpace(s?.Trim()) ? string.Empty : $"{s.Trim()}\n";
	/// <summary>
	/// Same rule as ToLineOrEmpty, but appends ", " so the parts join into a single line.
	/// </summary>
	private string ToCommaSeparatedOrEmpty(string s) => string.IsNullOrWhiteSpace(s?.Trim()) ? string.Empty : $"{s.Trim()}, ";

	/// <summary>
	/// Company, street lines, city and state each go on their own line, then postcode with country.
	/// A blank line follows, then the phone.
	/// </summary>
	public override string ToString()
	{
		var result = string.Empty;

		result += this.ToLineOrEmpty(this.Company);
		result += this.ToLineOrEmpty(this.StreetAddressLine1);
		result += this.ToLineOrEmpty(this.StreetAddressLine2);
		result += this.ToLineOrEmpty(this.City);
		result += this.ToLineOrEmpty(this.State);
		result += this.ToLineOrEmpty($"{this.Postcode} {this.Country}");
		// Puts a blank line between the address block and the phone line. When there is no phone,
		// the final Trim removes it.
		result += "\n";

		if (!string.IsNullOrWhiteSpace(this.Phone))
		{
			result += this.ToLineOrEmpty($"Tel: {this.Phone}");
		}

		return result.Trim();
	}

	/// <summary>
	/// Keeps its trailing newline, because ToDisplayString appends it directly as one line.
	/// </summary>
	public string ToFullNameString() => this.ToLineOrEmpty($"{this.FirstName} {this.LastName}");

	public string ToDisplayDeliveryAddressString()
	{
		var result = string.Empty;

		result += this.ToLineOrEmpty($"{this.Code}");
		// The phone joins the company line after " | " only when there is one.
		result += string.IsNullOrWhiteSpace(this.Phone) ? this.ToLineOrEmpty($"{this.Company}") : this.ToLineOrEmpty($"{this.Company} | {this.Phone}");
		result += this.ToCommaSeparatedAddressOnlyString();

		return result.Trim();
	}

	public string ToDisplayString()
	{
		var result = string.Empty;

		result += this.ToLineOrEmpty($"{this.Code}");
		result += this.ToFullNameString();
		result += this.ToLineOrEmpty($"{this.Company}");
		result += this.ToLineOrEmpty($"{this.StreetAddressLine1}");
		result += this.ToLineOrEmpty($"{this.StreetAddressLine2}");
		result += this.ToLineOrEmpty($"{this.City} {this.State}");
		result += this.ToLineOrEmpty($"{this.Postcode} {this.Country}");

		if (!string.IsNullOrWhiteSpace(this.Phone))
		{
			result += this.ToLineOrEmpty($"Tel: {this.Phone}");
		}

		return result.Trim();
	}

	public string ToAddressOnlyString()
	{
		var result = string.Empty;

		result += this.ToLineOrEmpty(this.StreetAddressLine1);
		result += this.ToLineOrEmpty(this.StreetAddressLine2);
		result += this.ToLineOrEmpty($"{this.City} {this.State}");
		result += this.ToLineOrEmpty($"{this.Postcode} {this.Country}");

		return result.Trim();
	}

	public string ToCommaSeparatedAddressOnlyString()
	{
		var result = string.Empty;

		result += this.ToCommaSeparatedOrEmpty(this.StreetAddressLine1);
		result += this.ToCommaSeparatedOrEmpty(this.StreetAddressLine2);
		result += this.ToCommaSeparatedOrEmpty($"{this.City} {this.State}");
		result += this.ToCommaSeparatedOrEmpty($"{this.Postcode} {this.Country}");

		// Removes the separator left behind by the last non-blank part. For example, only a city
		// of "Paris" gives "Paris, " before this step and "Paris" after it.
		if (result.EndsWith(", "))
		{
			result = result.Remove(result.Length - 2);
		}

		return result.Trim();
	}

	/// <summary>
	/// Compares names, company, phone, street lines, city, postcode and country with exact,
	/// case-sensitive string equality. Code, State, Email, Area, coordinates and incoterm fields
	/// are ignored. This overload is chosen only when the argument's static type is WpAddress.
	/// </summary>
	public bool Equals(WpAddress compareAddress)
	{
		if(compareAddress == null)
		{
			return false;
		}

		if (
			compareAddress.FirstName == this.FirstName &&
			compareAddress.LastName == this.LastName &&
			compareAddress.Company == this.Company &&
			compareAddress.Phone == this.Phone &&
			compareAddress.StreetAddressLine1 == this.StreetAddressLine1 &&
			compareAddress.StreetAddressLine2 == this.StreetAddressLine2 &&
			compareAddress.City == this.City &&
			compareAddress.Postcode == this.Postcode &&
			compareAddress.Country == this.Country
		)
		{
			return true;
		}
		
		return false;
	}
}
