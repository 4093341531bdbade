/*
 * A state or province with a name and a code. Equality and hashing use only the code. The static
 * lookup finds a state inside WpCountry.SupportedCountries by country code and state code.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpState
    {
        private string _name;

        [JsonProperty("name")]
        public string Name
        {
            // The raw value is kept as set. HTML removal and decoding run on every read, so the
            // JSON value round-trips unchanged in _name.
            get { return _name.RemoveHtmlAndDecode(); }
            set { _name = value; }
        }

        [JsonProperty("code")]
        public string Code { get; set; }

        #region Equality comparer

        public override bool Equals(object obj)
        {
            var other = obj as WpState;
            if (other == null)
            {
                return false;
            }
            // Names are ignored, so two states with the same code but different names are equal.
            // Two states with null codes are also equal.
            return this.Code == other.Code;
        }

        public override int GetHashCode()
        {
            // Hashes only Code, to stay consistent with Equals. A null code hashes to 0.
            return Code?.GetHashCode() ?? 0;
        }

        #endregion

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Returns null in three cases: the country code is not supported, the country has no state
        /// list, or no state has the given code.
        /// </summary>
        public static WpState GetState(string countryCode, string stateCode)
        {
            var country = WpCountry.SupportedCountries.FirstOrDefault(countryItem => countryItem.Code == countryCode);
            if (country == null)
                return null;
            var states = country.States;
            if (states == null)
                return null;
            return states.FirstOrDefault(state => state.Code == stateCode);
        }
    }
}
