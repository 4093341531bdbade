/*
 * Builds the checkout add-on item view models shown for carts, orders and ePOD deliveries, and
 * stores their values in cart or order add-on dictionaries. Portal settings decide which add-ons a
 * document shows, and each add-on's type picks a view model: selection, customer, file, date, text
 * or ePOD. Cart add-ons live in the local cart database, so every cart write reloads and re-saves
 * the cart. Pending files, payment proofs and ePOD signatures are uploaded as media, and the
 * returned ids and URLs are written back onto the add-on or the order's attachments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class CheckoutAddonService : ICheckoutAddonService
    {
        /// <summary>
        /// Media name used when uploading a payment proof image.
        /// </summary>
        public const string PaymentProofImageName = "Payment";

        /// <summary>
        /// Prefix for uploaded add-on files that are not PDFs; the file's index in the pending list
        /// is appended, for example "Image_Checkout_0".
        /// </summary>
        public const string CheckoutAddonImageName = "Image_Checkout_";

        /// <summary>
        /// Prefix for the uploaded ePOD signature; the upload always appends "1" to it.
        /// </summary>
        public const string EpodSignatureName = "Image_ReceivedByEsignature_";

        /// <summary>
        /// Dictionary key under which the remark text add-on is stored on an order.
        /// </summary>
        public const string RemarkKey = "Remark";

        /// <summary>
        /// Fallback key for the payment proof add-on, used only when the cloud setting is null.
        /// </summary>
        public const string DefaultDelayedPaymentProofCheckoutAddonKey = "Proof Of Payment";
        public const string DefaultProofOfDeliveryKey = "Proof Of Delivery";
        /// <summary>
        /// Attachment key given to uploaded proof-of-delivery files; GetCheckoutAddonsForEpod later
        /// groups attachments by this key.
        /// </summary>
        public const string DefaultProofOfDeliveryForAttachmentKey = "ProofOfDelivery";
        /// <summary>
        /// Attachment key for the uploaded signature; it is also the display key of the signature
        /// file item.
        /// </summary>
        private const string ReceivedByEsignature = "ReceivedByEsignature";

        private readonly IFetchService _fetch;
        private readonly ISessionService _session;
        private readonly IPhotoService _photo;
        private readonly ICartService _cart;
        private readonly IUserDialogs _dialogs;
        private readonly IMvxNavigationService _navigation;
        private readonly ISettingsService _settings;
        private readonly ICameraService _camera;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IEpodService _epod;
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IFilePickingService _filePickingService;

        public string DelayedPaymentProofKey => _settings.CloudSettings.SettingsPayment.DelayedPaymentProofCheckoutAddonKey;

        /// <summary>
        /// The null-coalescing operator replaces only a null setting, so an empty string from the
        /// settings is kept as the key.
        /// </summary>
        public string PaymentKey => DelayedPaymentProofKey ?? DefaultDelayedPaymentProofCheckoutAddonKey;

        /// <summary>
        /// True only for direct B2C configurations; it is passed to customer add-ons as their
        /// visibility flag.
        /// </summary>
        private bool DummyMustShowCustomerAddon
        {
            get
            {
                if (_appConfiguration.IsDirectB2C)
                {
                    return true;
                }
                 return false;
            }
        }


        public CheckoutAddonService(
            ISessionService session,
            IFetchService fetch,
            IBarcodeScannerService barcodeScanner,
            IEpodService epod,
            IPhotoService photo,
            ICartService cart,
            IUserDialogs dialogs,
            IMvxNavigationService navigation,
            ISettingsService settings,
            ICameraService camera,
            IPdfExecutor pdfExecutor,
            IFilePickingService filePickingService)
        {
            _fetch = fetch;
            _session = session;
            _barcodeScanner = barcodeScanner;
            _epod = epod;
            _photo = photo;
            _cart = cart;
            _dialogs = dialogs;
            _navigation = navigation;
            _settings = settings;
            _camera = camera;
            // Resolved from the MvvmCross container instead of being injected, so the app
            // configuration service must be registered before this service is constructed.
            _appConfiguration = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            _pdfExecutor = pdfExecutor;
            _filePickingService = filePickingService;
        }

        /// <summary>
        /// Cart variant: the current value is read from the locally stored cart under the add-on's
        /// name, and may be null when the cart has no such entry yet.
        /// </summary>
        private BaseCheckoutAddonItemViewModel ConvertToCheckoutAddon(WpSpOrderCheckoutAddon wpAddon, string cartName)
        {
            // A null type becomes "", so the comparisons below cannot throw. Only "customer"
            // ignores case; "select", "file" and "text" must match exactly.
            var addonType = wpAddon.Type ?? "";
            var addonName = wpAddon.Name;
            var isCompulsory = wpAddon.IsCompulsory;

            var wpCheckoutAddon = GetCheckoutAddOn(cartName, addonName);

            if (addonType == "select")
            {
                var options = wpAddon.Options;
                return new CheckoutAddonSelectionItemViewModel(
                    name: addonName,
                    checkoutAddOn: wpCheckoutAddon,
                    options: options,
                    isRequired: isCompulsory);
            }
            else if (addonType.Equals("customer", StringComparison.OrdinalIgnoreCase))
            {
                return new CheckoutAddonCustomerItemViewModel(
                        name: addonName,
                        checkoutAddOn: wpCheckoutAddon,
                        isRequired: isCompulsory,
                        cartName: cartName,
                        order: null,
                        isVisible: DummyMustShowCustomerAddon
                    );
            }
            else if (addonType == "file")
            {
                return new CheckoutAddonFileItemViewModel(
                    addonName,
                    wpCheckoutAddon,
                    _photo,
                    _camera,
                    _navigation,
                    _pdfExecutor,
                    _filePickingService,
                    _dialogs,
                    isCompulsory);
            }
            else if (addonType == "text" && addonName == "PO Date (yyyyMMdd)" && _session.Supplier.IsFfm)
            {
                return new CheckoutAddonDateItemViewModel(_dialogs, addonName, wpCheckoutAddon, isCompulsory);
            }

            return new CheckoutAddonTextItemViewModel(
                name: addonName,
                checkoutAddOn: wpCheckoutAddon,
                isRequired: isCompulsory);
        }

        /// <summary>
        /// Builds a view model from an entry already on an order. The key is the add-on name, and
        /// "as T" gives null if the created view model is not assignable to T. The file check runs
        /// before the ePOD check, so an "ePOD" entry of file type becomes a file item.
        /// </summary>
        public T ConvertToCheckOutAddon<T>(KeyValuePair<string, WpCheckoutAddOn> orderAddon, WpOrder order = null)
            where T : BaseCheckoutAddonItemViewModel
        {
            var key = orderAddon.Key;
            var addonImpl = orderAddon.Value;
            var addonType = addonImpl.Type ?? "";

            if (addonType == "file")
            {
                return new CheckoutAddonFileItemViewModel(key, addonImpl, _photo, _camera, _navigation, _pdfExecutor, _filePickingService, _dialogs, false) as T;
            }
            if (addonType.Equals("customer", StringComparison.OrdinalIgnoreCase))
            {
                // An empty cart name is passed because this add-on belongs to an order, not a
                // cart.
                return new CheckoutAddonCustomerItemViewModel(key, addonImpl, false, string.Empty, order, DummyMustShowCustomerAddon, false) as T;
            }
            if (key == "ePOD")
            {
                var eposCodeValidityDurationInMinutes = _settings.CloudSettings.Ordering.EpodQrCodeValidityDurationInMinutes;
                return new CheckoutAddonEpodItemViewModel(key, addonImpl, eposCodeValidityDurationInMinutes, _epod, true, false) as T;
            }
            else
            {
                return new CheckoutAddonTextItemViewModel(key, addonImpl, false, false) as T;
            }
        }

        /// <summary>
        /// Rebuilds ePOD file items from an order's attachments. Attachments keyed
        /// "ProofOfDelivery" become one "Proof Of Delivery" file item, and signature attachments
        /// become a second item. A group with no matching attachments adds no item, so the result
        /// has zero, one or two entries.
        /// </summary>
        private List<BaseCheckoutAddonItemViewModel> GetCheckoutAddonsForEpod(List<WpAttachment> attachments)
        {
            var proofOfDelivery = attachments
                .Where(x => x.Key == DefaultProofOfDeliveryForAttachmentKey)
                .ToList();

            // This local name hides the class constant of the same name, which is why the constant
            // is qualified with the class name below.
            var ReceivedByEsignature = attachments
                .Where(x => x.Key == CheckoutAddonService.ReceivedByEsignature)
                .ToList();

            // Packs a group of attachments into one file-type add-on, with attachment ids as
            // Values and URLs in the same order.
            WpCheckoutAddOn GetCheckoutAddon(List<WpAttachment> proofOfDelivery)
            {
                var proofOfDeliveryIds = proofOfDelivery.Select(x => x.Id.ToString()).ToList();
                var proofOfDeliveryURLs = proofOfDelivery.Select(x => x.Url).ToList();

                return new WpCheckoutAddOn()
                {
                    Type = "file",
                    Values = proofOfDeliveryIds,
                    Urls = proofOfDeliveryURLs
                };
            }

            CheckoutAddonFileItemViewModel GetItemViewModel(
                string wpAddonKey,
                WpCheckoutAddOn wpAddon)
            {
                var addonType = wpAddon.Type ?? "";
                return new CheckoutAddonFileItemViewModel(wpAddonKey, wpAddon, _photo, _camera, _navigation, _pdfExecutor, _filePickingService, _dialogs, false);
            }

            var addonItems = new List<BaseCheckoutAddonItemViewModel>();

            if (!proofOfDelivery.IsNullOrEmpty())
            {
                addonItems.Add(GetItemViewModel(DefaultProofOfDeliveryKey, GetCheckoutAddon(proofOfDelivery)));
            }
            if (!ReceivedByEsignature.IsNullOrEmpty())
            {
                addonItems.Add(GetItemViewModel(CheckoutAddonService.ReceivedByEsignature, GetCheckoutAddon(ReceivedByEsignature)));
            }

            return addonItems;
        }

        /// <summary>
        /// Order variant used for partial orders and ePOD. It has no customer branch, so a
        /// customer-type add-on becomes a text item here unless it is named "ePOD". The type is not
        /// defaulted to "", which is harmless because == on a null string just returns false.
        /// </summary>
        private BaseCheckoutAddonItemViewModel ConvertToCheckoutAddon(WpSpOrderCheckoutAddon wpAddon, WpOrder order)
        {
            var addonType = wpAddon.Type;
            var addonName = wpAddon.Name;

            var wpCheckoutAddon = GetCheckoutAddOn(order, addonName);

            var isCompulsory = wpAddon.IsCompulsory;

            if (addonType == "select")
            {
                var options = wpAddon.Options;
                return new CheckoutAddonSelectionItemViewModel(
                    name: addonName,
                    checkoutAddOn: wpCheckoutAddon,
                    options: options,
                    isRequired: isCompulsory);
            }
            else if (addonType == "file")
            {
                return new CheckoutAddonFileItemViewModel(
                    addonName,
                    wpCheckoutAddon,
                    _photo,
                    _camera,
                    _navigation,
                    _pdfExecutor,
                    _filePickingService,
                    _dialogs,
                    isCompulsory,
                    true,
                    false
                );
            }
            else if (addonName == "ePOD")
            {
                var eposCodeValidityDurationInMinutes = _settings.CloudSettings.Ordering.EpodQrCodeValidityDurationInMinutes;
                // Unlike the generic converter, this ePOD item also receives the dialogs and the
                // barcode scanner.
                return new CheckoutAddonEpodItemViewModel(addonName, wpCheckoutAddon, eposCodeValidityDurationInMinutes, _dialogs, _barcodeScanner, _epod, true, false, true);
            }
            else
            {
                return new CheckoutAddonTextItemViewModel(addonName, wpCheckoutAddon, false, true);
            }
        }

        /// <summary>
        /// Decides whether an enabled add-on shows for a document. Checks run in a fixed order and
        /// the first match wins: credit note, invoice, quotation, sales order, transfer note. For
        /// example, an add-on with only DisplayForInvoice set and status "quotation" returns
        /// DisplayForQuotation, which is false, so it is hidden.
        /// </summary>
        private bool ToDisplayForDocumentOrder(WpSpOrderCheckoutAddon addon, string? status, string? documentType)
        {
            if (!addon.IsDisplayed)
            {
                return false;
            }

            // An add-on with none of the five document flags set is shown on every document type.
            if (IsDisplayForAllTypesOfDocument(addon))
            {
                return true;
            }

            var initialOrderStatus = _settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus();
            // The configured initial status of a sales return is also treated as a credit note.
            if (WpOrderStatuses.CreditNoteStatusSlugs.Contains(status) || status == initialOrderStatus || documentType == "Credit Note" || documentType == "credit_note")
            {
                return addon.DisplayForCreditNote;
            }

            if (WpOrderStatuses.InvoiceStatusSlugs.Contains(status) || documentType == "Invoice" || documentType == "invoice")
            {
                return addon.DisplayForInvoice;
            }

            if (status == "quotation" || documentType == "Quotation")
            {
                return addon.DisplayForQuotation;
            }

            if (documentType == "Sales Order")
            {
                return addon.DisplayForSalesOrder;
            }

            if (status == "transfer-note")
            {
                return addon.DisplayForTransferNote;
            }

            // A status and document type that match none of the cases hide any add-on that has at
            // least one document flag set.
            return false;
        }

        /// <summary>
        /// True only when every document flag is false, meaning the add-on is not restricted to any
        /// document type.
        /// </summary>
        private bool IsDisplayForAllTypesOfDocument(WpSpOrderCheckoutAddon addon)
        {
            return
                !(addon.DisplayForCreditNote ||
                addon.DisplayForInvoice ||
                addon.DisplayForQuotation ||
                addon.DisplayForSalesOrder ||
                addon.DisplayForTransferNote);
        }

        /// <summary>
        /// Filters the portal's order add-ons for a status and document type, keeping their portal
        /// order.
        /// </summary>
        private IList<WpSpOrderCheckoutAddon> GetCheckoutAddonsToDisplay(string? status, string? documentType)
        {
            var checkoutAddons = _settings.SettingsPortal.OrderCheckoutAddons
                .Where(c => ToDisplayForDocumentOrder(c, status, documentType))
                .ToList();

            if (checkoutAddons == null)
            {
                checkoutAddons = new List<WpSpOrderCheckoutAddon>();
            }

            return checkoutAddons;
        }

        /// <summary>
        /// Lets callers skip the add-on section when no add-on applies to the document.
        /// </summary>
        public bool HasCheckoutAddonsToDisplay(string? status, string? documentType)
        {
            var checkoutAddons = GetCheckoutAddonsToDisplay(status, documentType);
            return checkoutAddons.Any();
        }

        /// <summary>
        /// Starts a blank ePOD capture with a single "Proof Of Delivery" file item holding an empty
        /// add-on.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForEpod()
        {
            var key = DefaultProofOfDeliveryKey;
            var isEditable = true;
            WpCheckoutAddOn wpAddon = new();

            return new List<BaseCheckoutAddonItemViewModel>
            {
                new CheckoutAddonFileItemViewModel(
                    key,
                    wpAddon,
                    _photo,
                    _camera,
                    _navigation,
                    _pdfExecutor,
                    _filePickingService,
                    _dialogs,
                    isEditable
                )
            }.ToObservableCollection();
        }

        /// <summary>
        /// An order with null or empty attachments gives an empty collection without touching
        /// GetCheckoutAddonsForEpod.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForEpodOrder(WpOrder order)
        {
            return order.Attachments == null || order.Attachments.Count == 0
               ? new ObservableCollection<BaseCheckoutAddonItemViewModel>()
               : GetCheckoutAddonsForEpod(order.Attachments.ToList()).ToObservableCollection();
        }

        /// <summary>
        /// Values already stored in the cart are loaded into the items. Only when the cart has no
        /// add-ons yet are the new items written back, so the first visit seeds the cart and later
        /// visits keep the stored values.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForCart(string cartName, string? status, string? documentType)
        {
            var checkoutAddons =
                GetCheckoutAddonsToDisplay(status, documentType)
                    .Select(x => ConvertToCheckoutAddon(x, cartName))
                    .ToObservableCollection();

            if (!CartHasCheckoutAddons(cartName))
            {
                SaveCheckoutAddOnsToCart(checkoutAddons, cartName);
            }

            return checkoutAddons;
        }

        /// <summary>
        /// Entries with no text value, no pending files and no URLs are dropped, so empty add-ons
        /// are not shown for an existing order.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForOrder(WpOrder order)
        {
            var checkoutAddonDictionary = order.CheckoutAddOns ?? new Dictionary<string, WpCheckoutAddOn>();
            return checkoutAddonDictionary.Count == 0
                ? new ObservableCollection<BaseCheckoutAddonItemViewModel>()
                : checkoutAddonDictionary
                    .Where(x => HasValue(x.Value))
                    .Select(y => ConvertToCheckOutAddon<BaseCheckoutAddonItemViewModel>(y, order))
                    .ToObservableCollection();
        }

        /// <summary>
        /// The document type is tried first as a slug and then as its display name, because
        /// ToDisplayForDocumentOrder compares against names such as "Sales Order" as well as slugs.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForPartialOrder(WpOrder order)
        {
            return _settings.SettingsPortal.OrderCheckoutAddons
                .Where(c =>
                {
                    var documentTypeNumberSlug = order.DocumentTypeSlug;

                    if (ToDisplayForDocumentOrder(c, order.StatusSlug, documentTypeNumberSlug))
                    {
                        return true;
                    }

                    var documentTypeName = DocumentTypeUtil.GetDocumentTypeNameFromSlug(documentTypeNumberSlug);

                    return ToDisplayForDocumentOrder(c, order.StatusSlug, documentTypeName);
                })
                .Select(x => ConvertToCheckoutAddon(x, order))
                .ToObservableCollection();
        }

        /// <summary>
        /// Picks only the ePOD add-ons, ignoring IsDisplayed and the document flags. &amp;&amp;
        /// binds tighter than ||, so "ePOD" needs the QR-code setting and "ePOD Attachment" needs
        /// the attachment setting.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> InitializeForPartialOrderEpod(WpOrder order)
        {
            var addons = _settings.SettingsPortal.OrderCheckoutAddons;
            var isEpodEnabled = _settings.CloudSettings.Ordering.IsEpodQrCodeEnabled;
            var isEpodAttachmentEnabled = _settings.CloudSettings.Ordering.IsEpodAttachmentEnabled;

            return addons
               .Where(c => isEpodEnabled && c.Name == "ePOD" || isEpodAttachmentEnabled && c.Name == "ePOD Attachment")
                .Select(x => ConvertToCheckoutAddon(x, order))
                .ToObservableCollection();
        }

        /// <summary>
        /// An add-on counts as filled if it has any one of text, pending files or uploaded URLs.
        /// </summary>
        private bool HasValue(WpCheckoutAddOn addOn)
        {
            var hasTextValue = !string.IsNullOrEmpty(addOn.Value);
            var hasFilesToUpload = addOn.FilePathsToUpload != null && addOn.FilePathsToUpload.Any();
            var hasUrls = addOn.Urls != null && addOn.Urls.Any();

            return hasTextValue || hasFilesToUpload || hasUrls;
        }

        /// <summary>
        /// Reads the stored cart on every call, and returns null when the key is absent.
        /// </summary>
        public WpCheckoutAddOn? GetCheckoutAddOn(string cartName, string key)
        {
            var cart = _cart.GetCartFromLocalDatabase(cartName);
            var addonDictionary = cart.CheckoutAddOns;

            return addonDictionary.ContainsKey(key)
                ? addonDictionary[key]
                : null;
        }

        public bool CartHasCheckoutAddons(string cartName)
        {
            var cart = _cart.GetCartFromLocalDatabase(cartName);
            var addonDictionary = cart.CheckoutAddOns;

            return addonDictionary != null && addonDictionary.Any();
        }

        /// <summary>
        /// Returns null when the order has no add-ons, the key is null or empty, or the key is not
        /// present.
        /// </summary>
        public string? GetCheckoutAddOnValue(WpOrder order, string key)
        {
            var addon = GetCheckoutAddOn(order, key);

            return addon?.Value;
        }

        public WpCheckoutAddOn? GetCheckoutAddOn(WpOrder order, string key)
        {
            if (order.CheckoutAddOns == null || key.IsNullOrEmpty())
            {
                return null;
            }

            // TryGetValue leaves the out variable null when the key is missing, so no exception is
            // thrown for an unknown key.
            order.CheckoutAddOns.TryGetValue(key, out var wpCheckoutAddOn);

            return wpCheckoutAddOn;
        }

        /// <summary>
        /// A null value is ignored and any existing entry is left alone, while an empty string is
        /// stored. A non-null value replaces the whole entry with a new text add-on.
        /// </summary>
        public void SetCheckoutAddOnValue(WpOrder order, string key, string value)
        {
            if (value == null)
            {
                return;
            }

            if (order.CheckoutAddOns == null)
            {
                order.CheckoutAddOns = new Dictionary<string, WpCheckoutAddOn>();
            }

            order.CheckoutAddOns[key] = new WpCheckoutAddOn
            {
                Type = "text",
                Value = value
            };
        }

        /// <summary>
        /// A null add-on is ignored; otherwise the entry under the key is overwritten.
        /// </summary>
        public void SetCheckoutAddOn(WpOrder order, string key, WpCheckoutAddOn addon)
        {
            if (addon == null)
            {
                return;
            }

            if (order.CheckoutAddOns == null)
            {
                order.CheckoutAddOns = new Dictionary<string, WpCheckoutAddOn>();
            }

            order.CheckoutAddOns[key] = addon;
        }

        /// <summary>
        /// Replaces any entry under the payment key with an add-on holding only the local image
        /// path. UploadFileCheckoutAddonsAsync later detects that path and uploads it as a payment
        /// proof.
        /// </summary>
        public void SetPaymentProofImageAddon(WpOrder order, string imagePath)
        {
            var key = PaymentKey;

            if (order.CheckoutAddOns == null)
            {
                order.CheckoutAddOns = new Dictionary<string, WpCheckoutAddOn>();
            }

            order.CheckoutAddOns[key] = new WpCheckoutAddOn
            {
                PaymentProofImageToUpload = imagePath
            };
        }

        /// <summary>
        /// The view model's current state is converted to a stored add-on under its own key.
        /// </summary>
        public void SetCheckoutAddOnToCart(BaseCheckoutAddonItemViewModel addon, string cartName)
        {
            var key = addon.Key;
            var value = addon.ConvertToWpCheckoutAddon();

            SetCheckoutAddOn(cartName, key, value);
        }

        /// <summary>
        /// Each add-on loads and saves the cart separately, so n add-ons cause n database round
        /// trips.
        /// </summary>
        public void SaveCheckoutAddOnsToCart(IList<BaseCheckoutAddonItemViewModel> addons, string cartName)
        {
            foreach (var addon in addons)
            {
                SetCheckoutAddOnToCart(addon, cartName);
            }
        }

        /// <summary>
        /// Load, modify, save: the change is persisted right away, and entries under other keys are
        /// kept.
        /// </summary>
        public void SetCheckoutAddOn(string cartName, string key, WpCheckoutAddOn value)
        {
            var cart = _cart.GetCartFromLocalDatabase(cartName);

            cart.CheckoutAddOns[key] = value;

            _cart.SaveCartIntoLocalDatabase(cart, true);
        }

        /// <summary>
        /// A null dictionary writes nothing; otherwise each entry is set in turn, replacing entries
        /// with the same key.
        /// </summary>
        public void SetCheckoutAddOns(string cartName, IDictionary<string, WpCheckoutAddOn>? addonDictionary)
        {
            if (addonDictionary == null)
            {
                return;
            }

            foreach (var keyValue in addonDictionary)
            {
                SetCheckoutAddOn(cartName, keyValue.Key, keyValue.Value);
            }
        }

        /// <summary>
        /// Always stores the remark as a text add-on, even when the value is null or empty.
        /// </summary>
        public void SetRemarkCheckoutAddOn(WpOrder order, string value)
        {
            var wpAddon = new WpCheckoutAddOn
            {
                Type = "text",
                Value = value
            };

            SetCheckoutAddOn(order, RemarkKey, wpAddon);
        }

        public string? GetRemarkCheckoutAddOnValue(WpOrder order)
        {
            return GetCheckoutAddOnValue(order, RemarkKey);
        }

        /// <summary>
        /// True when a payment proof path is set or at least one pending file path exists. The
        /// paths are not checked against the file system here.
        /// </summary>
        public bool HasPhotosToUpload(WpCheckoutAddOn? addOn)
        {
            if (addOn == null)
            {
                return false;
            }

            var filePath = addOn.PaymentProofImageToUpload;
            var filePaths = addOn.FilePathsToUpload;

            var hasFilesToUpload = !string.IsNullOrEmpty(filePath);

            return (filePaths != null && filePaths.Any()) || hasFilesToUpload;
        }

        /// <summary>
        /// Uploads every add-on that has pending files, mutating the entries in place. An add-on
        /// with a payment proof path goes through UploadPaymentProofAsync; otherwise its file list
        /// is uploaded. Uploads are awaited one after another.
        /// </summary>
        public async Task UploadFileCheckoutAddonsAsync(WpOrder order)
        {
            if (order.CheckoutAddOns.IsNullOrEmpty())
            {
                return;
            }

            var supplier = _session.Supplier;
            var checkoutAddonDictionary = order.CheckoutAddOns ?? new Dictionary<string, WpCheckoutAddOn>();

            if (checkoutAddonDictionary.IsNullOrEmpty())
            {
                return;
            }

            foreach (var keyValue in checkoutAddonDictionary)
            {
                var existingAddon = keyValue.Value;

                if (HasPhotosToUpload(existingAddon))
                {
                    if (string.IsNullOrEmpty(existingAddon.PaymentProofImageToUpload))
                    {
                        await UploadCheckoutAddonPhotosAsync(supplier, existingAddon);
                    }
                    else
                    {
                        await UploadPaymentProofAsync(supplier, existingAddon);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads each proof-of-delivery add-on's pending files and appends the resulting
        /// attachments to the order. It then always uploads the signature and appends it as a
        /// further attachment. If the list is null or empty, it returns before the signature is
        /// uploaded and the order is left unchanged.
        /// </summary>
        public async Task UploadEpodFilesAndAnnotateOrderAsync(WpOrder order, List<WpCheckoutAddOn> proofOfDeliveryAttachments, ImageSource signatureImage)
        {
            if (proofOfDeliveryAttachments.IsNullOrEmpty())
            {
                return;
            }

            var supplier = _session.Supplier;
            var addons = proofOfDeliveryAttachments ?? new List<WpCheckoutAddOn>();

            if (addons.IsNullOrEmpty())
            {
                return;
            }

            // Creates the attachment list only when it is missing, so existing attachments are
            // kept and new ones are appended.
            order.Attachments ??= new List<WpAttachment>();

            foreach (var existingAddon in addons)
            {
                if (HasPhotosToUpload(existingAddon))
                {
                    var epodAttachments = await UploadCheckoutAddonPhotosAsync(supplier, existingAddon);
                    foreach (var epodAttachment in epodAttachments)
                    {
                        order.Attachments.Add(epodAttachment);
                    }
                }
            }

            var imageStream = await _photo.GetImageStreamAsync(signatureImage);
            // The signature is always uploaded under the same name, the signature prefix followed
            // by "1".
            var wpMedia = await _fetch.UploadMedia(supplier, $"{CheckoutAddonService.EpodSignatureName}1", imageStream);

            order.Attachments.Add(new WpAttachment
            {
                Id= wpMedia.Id,
                Url = wpMedia.SourceUrl,
                Key = ReceivedByEsignature,
                Date = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Walks the pending paths from last to first so that RemoveAt(i) does not shift the
        /// indexes still to be visited. For example, with three paths, index 2 is uploaded and
        /// removed, then 1, then 0. Paths that are empty or missing on disk are skipped and stay
        /// pending. Each upload appends its id and URL and records a proof-of-delivery attachment.
        /// </summary>
        private async Task<List<WpAttachment>> UploadCheckoutAddonPhotosAsync(Supplier supplier, WpCheckoutAddOn existingAddon)
        {
            var addonImageIds = existingAddon.Values ?? new List<string>();
            var addonImageUrls = existingAddon.Urls ?? new List<string>();
            var filesToUpload = existingAddon.FilePathsToUpload;

            var lastIndex = filesToUpload.Count - 1;

            var epodAttachments = new List<WpAttachment>();

            for (var i = lastIndex; i >= 0; i--)
            {
                var imagePath = filesToUpload[i];

                if (IsImagePathValid(imagePath))
                {
                    // A path ending in "pdf" (any case) is uploaded under its own path as the
                    // name; any other file is named by prefix and index, for example
                    // "Image_Checkout_1".
                    var name = imagePath.EndsWith("pdf", StringComparison.OrdinalIgnoreCase) ?
                        imagePath :
                        $"{CheckoutAddonImageName}{i}";

                    var imageStream = await _photo.GetImageStreamAsync(imagePath);
                    var wpMedia = await _fetch.UploadMedia(supplier, name, imageStream);
                    var id = wpMedia.Id.ToString();
                    var url = wpMedia.SourceUrl;
                    addonImageIds.Add(id);
                    addonImageUrls.Add(url);
                    filesToUpload.RemoveAt(i);
                    epodAttachments.Add(new WpAttachment
                    {
                        Id = wpMedia.Id,
                        Url = url,
                        Key = DefaultProofOfDeliveryForAttachmentKey,
                        Date = DateTime.UtcNow
                    });
                }
            }

            return epodAttachments;
        }

        /// <summary>
        /// Requires a non-empty path and an existing file; File.Exists returns false rather than
        /// throwing for a null path.
        /// </summary>
        private bool IsImagePathValid(string imagePath)
        {
            var hasValue = !string.IsNullOrEmpty(imagePath);
            var fileExists = System.IO.File.Exists(imagePath);

            return hasValue && fileExists;
        }

        /// <summary>
        /// A path that is empty or not found on disk leaves the add-on unchanged. After a
        /// successful upload the path is cleared, so later checks see nothing pending, and the
        /// media id and URL become the add-on's value.
        /// </summary>
        private async Task UploadPaymentProofAsync(Supplier supplier, WpCheckoutAddOn existingAddon)
        {
            var imagePath = existingAddon.PaymentProofImageToUpload;

            if (!IsImagePathValid(imagePath))
            {
                return;
            }

            var imageStream = await _photo.GetImageStreamAsync(imagePath);
            var wpMedia = await _fetch.UploadMedia(supplier, PaymentProofImageName, imageStream);

            existingAddon.PaymentProofImageToUpload = string.Empty;
            existingAddon.Value = wpMedia.Id.ToString();
            existingAddon.Url = wpMedia.SourceUrl;
        }

        /// <summary>
        /// Builds a new item from an explicitly given type instead of the portal type string,
        /// always starting with an empty add-on rather than a stored cart value. The cart name is
        /// used only by the customer item.
        /// </summary>
        public BaseCheckoutAddonItemViewModel CreateCheckoutAddon(
            WpSpOrderCheckoutAddon wpAddon,
            string cartName,
            CheckoutAddonTypes addOnType,
            bool isEditable)
        {
            var addonName = wpAddon.Name;
            var isCompulsory = wpAddon.IsCompulsory;
            var wpCheckoutAddon = new WpCheckoutAddOn();

            if (addOnType == CheckoutAddonTypes.SelectType)
            {
                var options = wpAddon.Options;
                return new CheckoutAddonSelectionItemViewModel(
                    name: addonName,
                    checkoutAddOn: wpCheckoutAddon,
                    options: options,
                    isRequired: isCompulsory,
                    isEditable: isEditable);
            }
            else if (addOnType == CheckoutAddonTypes.CustomerType)
            {
                return new CheckoutAddonCustomerItemViewModel(
                        name: addonName,
                        checkoutAddOn: wpCheckoutAddon,
                        isRequired: isCompulsory,
                        cartName: cartName,
                        order: null,
                        isVisible: DummyMustShowCustomerAddon,
                        isEditable: isEditable
                    );
            }
            else if (addOnType == CheckoutAddonTypes.FileType)
            {
                return new CheckoutAddonFileItemViewModel(
                    addonName,
                    wpCheckoutAddon,
                    _photo,
                    _camera,
                    _navigation,
                    _pdfExecutor,
                    _filePickingService,
                    _dialogs,
                    isCompulsory,
                    isEditable,
                    isEditable);
            }
            else if (addOnType == CheckoutAddonTypes.DateType && _session.Supplier.IsFfm)
            {
                return new CheckoutAddonDateItemViewModel(_dialogs, addonName, wpCheckoutAddon, isCompulsory, isEditable);
            }

            return new CheckoutAddonTextItemViewModel(
                name: addonName,
                checkoutAddOn: wpCheckoutAddon,
                isRequired: isCompulsory,
                isEditable: isEditable);
        }
    }
}
