using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// A country an address may be in, with the states the store accepts for it (store state codes).
    /// </summary>
    public class WpCountry
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("states")]
        public IList<WpState> States { get; set; }

        /// <summary>
        /// The countries the app offers for addresses and phone regions.
        /// </summary>
        public static IList<WpCountry> SupportedCountries { get; } = new List<WpCountry>
        {
            new WpCountry
            {
                Name = "Malaysia",
                Code = "MY",
                States = new List<WpState>
                {
                    new WpState { Code = "JHR", Name = "Johor" },
                    new WpState { Code = "KDH", Name = "Kedah" },
                    new WpState { Code = "KTN", Name = "Kelantan" },
                    new WpState { Code = "LBN", Name = "Labuan" },
                    new WpState { Code = "MLK", Name = "Malacca (Melaka)" },
                    new WpState { Code = "NSN", Name = "Negeri Sembilan" },
                    new WpState { Code = "PHG", Name = "Pahang" },
                    new WpState { Code = "PNG", Name = "Penang (Pulau Pinang)" },
                    new WpState { Code = "PRK", Name = "Perak" },
                    new WpState { Code = "PLS", Name = "Perlis" },
                    new WpState { Code = "SBH", Name = "Sabah" },
                    new WpState { Code = "SWK", Name = "Sarawak" },
                    new WpState { Code = "SGR", Name = "Selangor" },
                    new WpState { Code = "TRG", Name = "Terengganu" },
                    new WpState { Code = "PJY", Name = "Putrajaya" },
                    new WpState { Code = "KUL", Name = "Kuala Lumpur" }
                }
            },
            new WpCountry
            {
                Name = "Singapore",
                Code = "SG",
                States = new List<WpState>()
            }
        };

        /// <summary>
        /// Null when the code is not a supported country.
        /// </summary>
        public static WpCountry GetCountry(string code)
        {
            return SupportedCountries.FirstOrDefault(country => country.Code == code);
        }

        public static WpCountry GetCountryOrDefault(string code, string defaultCode)
        {
            return GetCountry(code) ?? GetCountry(defaultCode);
        }

        /// <summary>
        /// Null when this country has no state with the code.
        /// </summary>
        public WpState GetState(string stateCode)
        {
            return States?.FirstOrDefault(state => state.Code == stateCode);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
