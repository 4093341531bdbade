/*
 * Wraps a shipping address for display together with a key and a label. FullName and FullAddress
 * are computed from Address on each read, so the Address setter also raises notifications for
 * both. The constructor sets the key, then the address, then the label.
 */
using System;

using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ShippingAddressItemViewModel : BaseItemViewModel
    {
        int primaryKey;
        WpAddress address;
        string label;

        public int PrimaryKey
        {
            get => primaryKey;
            set
            {
                if (primaryKey == value)
                    return;

                primaryKey = value;
                RaisePropertyChanged(() => PrimaryKey);
            }
        }

        public WpAddress Address
        {
            get => address;
            set
            {
                // Uses the Equals override on WpAddress if it has one, otherwise reference
                // identity.
                if (Equals(address, value))
                    return;

                address = value;
                RaisePropertyChanged(() => FullName);
                RaisePropertyChanged(() => FullAddress);
                RaisePropertyChanged(() => Address);
            }
        }

        /// <summary>
        /// Requires a non-null Address; with FirstName "Ann" and LastName null, the concatenation
        /// gives "Ann " and Trim yields "Ann".
        /// </summary>
        public string FullName => (Address.FirstName + " " + Address.LastName)?.Trim();

        public string FullAddress => Address.ToCommaSeparatedAddressOnlyString();

        public string Label
        {
            get => label;
            set
            {
                if (string.Equals(label, value, StringComparison.Ordinal))
                    return;

                label = value;
                RaisePropertyChanged(() => Label);
            }
        }

        public ShippingAddressItemViewModel(WpAddress address, string label, int primaryKey)
        {
            PrimaryKey = primaryKey;
            Address = address;
            Label = label;
        }
    }
}
