/*
 * Bindable product license that is read from snake_case JSON and edited in the UI. Every setter
 * skips unchanged values and raises PropertyChanged. The ExpiryDate and ProductGroups setters also
 * raise events for the read-only IsExpired, ExpiryDateString and ProductGroupString, which have no
 * setters to do so. The JsonIgnore properties hold UI-side state: media attachment view models,
 * product group item view models and the chosen license type. That state is neither written to nor
 * read from JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Resources;
using J2N.Collections.Generic.Extensions;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ProductLicenseModel : INotifyPropertyChanged
    {
        private int id;
        private IList<LvReferenceImage> attachments;
        private int customerId;
        private DateTime? expiryDate;
        private string licenseName;
        private int licenseTypeId;
        private IList<string> productGroups;
        private IList<MediaAttachmentItemViewModel> mediaAttachments;
        private ProductLicenseTypeModel selectedProductLicenseType;
        private IList<ProductGroupItemViewModel> productGroupItems;

        [JsonProperty("id")]
        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                {
                    return;
                }

                id = value;
                NotifyPropertyChanged();
            }
        }

        [JsonProperty("attachments")]
        public IList<LvReferenceImage> Attachments
        {
            get => attachments;
            set
            {
                // For list types that do not override Equals, such as List<T>, this is a reference
                // check. A new list with the same items still raises the event, while changes
                // inside the current list raise nothing.
                if (Equals(Attachments, value))
                {
                    return;
                }

                attachments = value;
                NotifyPropertyChanged();
            }
        }

        [JsonProperty("customer_id")]
        public int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value)
                {
                    return;
                }

                customerId = value;
                NotifyPropertyChanged();
            }
        }

        [JsonProperty("expiry_date")]
        public DateTime? ExpiryDate
        {
            get => expiryDate;
            set
            {
                if (ExpiryDate == value)
                {
                    return;
                }

                expiryDate = value;
                // IsExpired and ExpiryDateString are computed on each read, so raising their names
                // here is how bound views learn that they changed.
                NotifyPropertyChanged(nameof(IsExpired));
                NotifyPropertyChanged(nameof(ExpiryDateString));
                NotifyPropertyChanged();
            }
        }

        [JsonProperty("license_name")]
        public string LicenseName
        {
            get => licenseName;
            set
            {
                if (string.Equals(licenseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                licenseName = value;
                NotifyPropertyChanged();
            }
        }

        [JsonProperty("license_type_id")]
        public int LicenseTypeId
        {
            get => licenseTypeId;
            set
            {
                if (licenseTypeId == value)
                {
                    return;
                }

                licenseTypeId = value;
                NotifyPropertyChanged();
            }
        }

        [JsonProperty("product_groups")]
        public IList<string> ProductGroups
        {
            get => productGroups;
            set
            {
                if (Equals(ProductGroups, value))
                {
                    return;
                }

                productGroups = value;
                // ProductGroupString is computed from ProductGroups on read, so it must be
                // announced whenever the list reference changes.
                NotifyPropertyChanged(nameof(ProductGroupString));
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public IList<MediaAttachmentItemViewModel> MediaAttachments
        {
            get => mediaAttachments;
            set
            {
                if (Equals(MediaAttachments, value))
                {
                    return;
                }

                mediaAttachments = value;
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public ProductLicenseTypeModel SelectedProductLicenseType
        {
            get => selectedProductLicenseType;
            set
            {
                if (Equals(selectedProductLicenseType, value))
                {
                    return;
                }

                selectedProductLicenseType = value;
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public IList<ProductGroupItemViewModel> ProductGroupItems
        {
            get => productGroupItems;
            set
            {
                if (Equals(ProductGroupItems, value))
                {
                    return;
                }

                productGroupItems = value;
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool IsExpired
        {
            get
            {
                // A license with no expiry date counts as expired, not as never expiring.
                if (!ExpiryDate.HasValue)
                {
                    return true;
                }

                // Compares whole local dates, so a license that expires today is still not expired
                // until the date rolls over.
                return ExpiryDate.Value.Date < DateTime.Now.Date;
            }
        }

        [JsonIgnore]
        public string ExpiryDateString
        {
            get
            {
                if (!ExpiryDate.HasValue)
                {
                    return AppResource.Dash;
                }

                // No culture is passed, so the "/" in this custom pattern becomes the current
                // culture's date separator.
                return ExpiryDate.Value.ToString("dd/MM/yyyy");
            }
        }

        [LiteDB.BsonIgnore]
        public ProductLicenseModel()
        {
        }

        /// <summary>
        /// Assigns through the setters, so the copy runs the same change checks as any edit. The
        /// lists and SelectedProductLicenseType are shared with the source, so changing items in
        /// the copy's lists also changes the original's.
        /// </summary>
        [LiteDB.BsonIgnore]
        public ProductLicenseModel(ProductLicenseModel productLicense)
        {
            Id = productLicense.Id;
            Attachments = productLicense.Attachments;
            CustomerId = productLicense.CustomerId;
            ExpiryDate = productLicense.ExpiryDate;
            LicenseName = productLicense.LicenseName;
            LicenseTypeId = productLicense.LicenseTypeId;
            ProductGroups = productLicense.ProductGroups;
            MediaAttachments = productLicense.MediaAttachments;
            SelectedProductLicenseType = productLicense.SelectedProductLicenseType;
            ProductGroupItems = productLicense.ProductGroupItems;
        }

        [JsonIgnore]
        public string ProductGroupString
        {
            get
            {
                // Null or empty groups show a dash; otherwise the names are joined with comma and
                // space, so ["A","B"] gives "A, B".
                if (!ProductGroups.IsNullOrEmpty())
                {
                    return string.Join(", ", ProductGroups.ToArray());
                }

                return AppResource.Dash;
            }
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
