/*
 * Base for checkout add-on rows. It holds a raw key and editable and required flags, all fixed at
 * construction, and derives display text from them. Subclasses supply value tracking, an
 * observable and the conversion to a WpCheckoutAddOn.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public abstract class BaseCheckoutAddonItemViewModel : BaseItemViewModel
    {
        private string _orderCheckoutAddOnType;

        public BaseCheckoutAddonItemViewModel(string name, bool isEditable, bool isRequired)
        {
            Key = name;
            IsEditable = isEditable;
            IsRequired = isRequired;
        }

        public bool IsEditable { get; }
        public bool IsRequired { get; }
        public string Key { get; }
        public string TranslatedKey
        {
            get
            {
                // This is computed on each read and never notified, which is enough because Key
                // cannot change after construction.
                return Translate(Key);
            }
        }

        private string Translate(string key)
        {
            // Matching is exact and case-sensitive: "Remark2" yields AppResource.Remark2, while
            // "remark" or any unlisted key such as "Delivery Date" is returned unchanged.
            switch (key)
            {
                case "Purchased From":
                    return AppResource.PurchasedFrom;
                case "Upload Receipt":
                    return AppResource.UploadReceipt;
                case "Receipt Number":
                    return AppResource.ReceiptNumber;
                case "Remark":
                    return AppResource.Remark;
                case "Notes":
                    return AppResource.Notes;
                case "Consignment Note":
                    return AppResource.ConsignmentNote;
                case "Project":
                    return AppResource.Project;
                case "Proof Of Payment":
                    return AppResource.ProofOfPayment;
                case "Remark2":
                    return AppResource.Remark2;
                case "PONumber":
                    return AppResource.PONumber;
                case "Proof Of Delivery":
                    return AppResource.ProofOfDelivery;
                case "ReceivedByEsignature":
                    return AppResource.ReceivedByESignature;
                default:
                    return key;
            }
        }

        public string RequiredText
        {
            get
            {
                // Gives AppResource.Asterix for required add-ons and an empty string otherwise, so
                // a label can always append it.
                return (this.IsRequired) ? AppResource.Asterix : String.Empty;
            }
        }

        public string OrderCheckoutAddOnType
        {
            get
            {
                return _orderCheckoutAddOnType;
            }
            set
            {
                if (_orderCheckoutAddOnType == value)
                {
                    return;
                }
                _orderCheckoutAddOnType = value;
                RaisePropertyChanged(() => OrderCheckoutAddOnType);
            }
        }

        /// <summary>
        /// Subclasses define how their value is observed, whether a value is present and how it
        /// becomes a WpCheckoutAddOn.
        /// </summary>
        public abstract System.IObservable<BaseCheckoutAddonItemViewModel> GetObservable();

        public abstract WpCheckoutAddOn ConvertToWpCheckoutAddon();

        public abstract bool HasValue { get; }
    }
}
