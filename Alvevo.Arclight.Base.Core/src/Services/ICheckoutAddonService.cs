/*
 * Declares the checkout add-on contract: add-ons are WpCheckoutAddOn values stored under string
 * keys, held either against a cart name or against a WpOrder. The Initialize methods build
 * ObservableCollections of BaseCheckoutAddonItemViewModel for carts, orders, partial orders and
 * Epod screens. Individual add-ons are converted to view models through CreateCheckoutAddon and
 * ConvertToCheckOutAddon. Uploads are asynchronous and take the order they belong to.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICheckoutAddonService
    {
        /// <summary>
        /// These key names can be passed to the key-taking accessors below.
        /// </summary>
        string DelayedPaymentProofKey { get; }
        string PaymentKey { get; }

        /// <summary>
        /// Takes the same status and document type pair as HasCheckoutAddonsToDisplay.
        /// </summary>
        ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForCart(string cartName, string status, string documentType);

        ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForOrder(WpOrder order);

        ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForPartialOrder(WpOrder order);

        ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForPartialOrderEpod(WpOrder order);

        bool HasCheckoutAddonsToDisplay(string status, string documentType);

        bool HasPhotosToUpload(WpCheckoutAddOn addOn);

        Task UploadFileCheckoutAddonsAsync(WpOrder order);

        /// <summary>
        /// Cart-keyed overloads use a cart name; the order-keyed ones below use a WpOrder.
        /// </summary>
        WpCheckoutAddOn GetCheckoutAddOn(string cartName, string key);

        void SetCheckoutAddOn(string cartName, string key, WpCheckoutAddOn value);

        void SetCheckoutAddOns(string cartName, IDictionary<string, WpCheckoutAddOn> addonDictionary);

        WpCheckoutAddOn GetCheckoutAddOn(WpOrder order, string key);

        void SetCheckoutAddOn(WpOrder order, string key, WpCheckoutAddOn addon);

        string GetCheckoutAddOnValue(WpOrder order, string key);

        void SetCheckoutAddOnValue(WpOrder order, string key, string value);

        void SetPaymentProofImageAddon(WpOrder order, string imagePath);

        void SetRemarkCheckoutAddOn(WpOrder order, string value);

        string GetRemarkCheckoutAddOnValue(WpOrder order);

        BaseCheckoutAddonItemViewModel CreateCheckoutAddon(WpSpOrderCheckoutAddon wpAddon, string cartName, CheckoutAddonTypes addOnType, bool isEditable);

        /// <summary>
        /// T must derive from BaseCheckoutAddonItemViewModel; order defaults to null, so a key and
        /// add-on pair can be converted without one.
        /// </summary>
        T ConvertToCheckOutAddon<T>(KeyValuePair<string, WpCheckoutAddOn> orderAddon, WpOrder order = null) where T : BaseCheckoutAddonItemViewModel;

        ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForEpod();

        /// <summary>
        /// Takes the attachment add-ons as a list and the signature as a Xamarin.Forms ImageSource.
        /// </summary>
        Task UploadEpodFilesAndAnnotateOrderAsync(WpOrder order, List<WpCheckoutAddOn> proofOfDeliveryAttachments, ImageSource signatureImage);

        ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForEpodOrder(WpOrder order);
    }
}
