/*
 * Converts addresses between the WordPress and Bagisto shapes in both directions. Name, phone,
 * city, postcode, state and country are copied as they are, and the two WordPress street fields
 * map to the Bagisto list of address lines. A null input in either direction gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Bagisto;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
    public class
        WpAddressBgAddressAdapter : IAdapter<WpAddress, BgAddress>
    {
        /// <summary>
        /// The first street line is always added, even when null or empty, so the list has at least
        /// one entry. The second line is added only when it has text, so "12 Main St" with "" gives
        /// a one-entry list.
        /// </summary>
        public BgAddress ConvertTo(WpAddress address)
        {
            if (address == null)
            {
                return null;
            }

            List<string> addressLines = new List<string>();
            addressLines.Add(address.StreetAddressLine1);
            if (!string.IsNullOrEmpty(address.StreetAddressLine2))
            {
                addressLines.Add(address.StreetAddressLine2);
            }
            return new BgAddress()
            {
                FirstName = address.FirstName,
                LastName = address.LastName,
                Phone = address.Phone,
                AddressLines = addressLines,
                City = address.City,
                Postcode = address.Postcode,
                State = address.State,
                Country = address.Country,
            
            };
        }

        public WpAddress ConvertTo(BgAddress address)
        {
            if (address != null)
            {
                // Only the first two lines are read, and any later lines are dropped. A missing
                // line becomes string.Empty rather than null, so a null second line comes back
                // from a round trip as "".
                return new WpAddress()
                {
                    FirstName = address.FirstName,
                    LastName = address.LastName,
                    Phone = address.Phone,
                    StreetAddressLine1 = address.AddressLines != null && address.AddressLines.Any() ? address.AddressLines.First() : string.Empty ,
                    StreetAddressLine2 = address.AddressLines != null && address.AddressLines.Any() && address.AddressLines.Count() > 1 ? address.AddressLines[1] : string.Empty ,
                    City = address.City,
                    Postcode = address.Postcode,
                    State = address.State,
                    Country = address.Country,
                };
            }

            return null;
        }
    }
}
