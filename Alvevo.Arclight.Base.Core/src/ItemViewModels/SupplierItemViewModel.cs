/*
 * Wraps a supplier-customer record for display, reading logo and name through its nested Supplier.
 * It shows the company name, or the user's full name when the company name is empty; a popup model
 * holds up to two such rows.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Tasks;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class SupplierItemViewModel : BaseItemViewModel
    {
        string _notificationCountString;

        public SupplierItemViewModel(SupplierCustomer supplier)
        {
            Supplier = supplier;
        }

        public SupplierCustomer Supplier { get; }

        public string LogoUrl => Supplier.Supplier.LogoUrl;

        public string Name => Supplier.Supplier.Name;

        /// <summary>
        /// Raises a change only when the text differs under ordinal comparison.
        /// </summary>
        public string NotificationCountString
        {
            get => _notificationCountString;
            set
            {
                if (string.Equals(_notificationCountString, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _notificationCountString = value;
                RaisePropertyChanged(() => NotificationCountString);
            }
        }

        public string CompanyName => Supplier.UserCompanyName;

        public string UserFullName => Supplier.UserFullName;

        public string DisplayUserName => CompanyName.IsNullOrEmpty() ? UserFullName : CompanyName;
    }

    public class SuppliersPopupItemViewModel
    {
        /// <summary>
        /// Visible when the wrapped record's Supplier has an Id; SupplierOne must be set, since it
        /// is dereferenced without a null check.
        /// </summary>
        public bool IsSupplierOneVisible => SupplierOne.Supplier?.Id != null;

        public bool IsSupplierTwoVisible => SupplierTwo.Supplier?.Id != null;

        public SupplierItemViewModel SupplierOne { get; set; }

        public SupplierItemViewModel SupplierTwo { get; set; }
    }
}
