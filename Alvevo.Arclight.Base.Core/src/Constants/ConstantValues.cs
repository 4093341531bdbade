using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Constants
{
    /// <summary>
    /// Values shared across view models, services and pages: sentinel dates, page sizes, tab
    /// headers and their indices, and a few small builders.
    /// </summary>
    public static class ConstantValues
    {
        /// <summary>
        /// Stands for "no date"; any real date compares greater than it.
        /// </summary>
        public static readonly DateTime NullDate = DateTime.MinValue;

        public const int PageSizeForPoints = 100;
        public const int PageSizeForRedeeemedCoupons = 100;
        public const int GetAllPostPerPage = 100;

        /// <summary>
        /// Put before a payment method name to build the key payment orders are grouped by.
        /// </summary>
        public const string PaymentOrderGroupKeyPrefix = "payment-method:";

        #region Manufacture popup tabs
        /// <summary>
        /// The indices follow the order of ManufactureTabHeaderList and ManufactureLocationTabHeaders.
        /// </summary>
        public const int IndexOfManufactureOverviewTab = 0;
        public const int IndexOfManufactureAttachmentTab = 1;
        public const int IndexOfSelectLocation = 0;
        public const int IndexOfSelectBatch = 1;

        public static ObservableCollection<string> ManufactureTabHeaderList => new ObservableCollection<string> { AppResource.Overview, AppResource.Attachment };
        public static ObservableCollection<string> ManufactureLocationTabHeaders => new ObservableCollection<string> { AppResource.Location, AppResource.Batch };
        #endregion

        public static ObservableCollection<string> StockOperationTabHeaderList => new ObservableCollection<string> { AppResource.Locations, AppResource.Items };

        /// <summary>
        /// Document groups of the Drive history; the pickup/delivery pair replaces the default one
        /// when the cloud setting asks for it.
        /// </summary>
        public static readonly IReadOnlyList<string> DocumentGroupConfigs = new[] { "Documents" };
        public static readonly IReadOnlyList<string> PickupDeliveryDocumentGroupConfigs = new[] { "Self Pickup", "Delivery" };

        /// <summary>
        /// Catalog modes that read stock from the to-location when no from-location is set (stock
        /// comes in from outside).
        /// </summary>
        public static readonly IReadOnlyList<CatalogMode> CatalogModesForToLocation = new[] { CatalogMode.StockInCatalog };

        public static readonly PaymentRelatedDocumentType[] AllPaymentRelatedDocumentTypes =
        {
            PaymentRelatedDocumentType.Invoice,
            PaymentRelatedDocumentType.CreditNote,
            PaymentRelatedDocumentType.Payment,
            PaymentRelatedDocumentType.SalesOrder
        };

        /// <summary>
        /// Statuses of a redeemed coupon that put it in the past tab.
        /// </summary>
        public static readonly IReadOnlyList<string> CouponPastStatuses = new[] { Enums.WpOrderStatuses.ExpiredStatusSlug, Enums.WpOrderStatuses.UsedStatusSlug };

        public static WpRole ConsumerRole => new WpRole { Id = WpUser.ConsumerRole, Name = "Consumer" };

        /// <summary>
        /// The "no batch" choice; its name and code are DefaultBatchCode.
        /// </summary>
        public static string DefaultBatchCode => AppResource.DefaultBatch;
        public static readonly WpBatch EmptyBatch = new WpBatch { Id = 0, Name = DefaultBatchCode, Code = DefaultBatchCode };

        /// <summary>
        /// False until the app configuration is registered.
        /// </summary>
        public static bool IsInventory => Mvx.IoCProvider.TryResolve(out IAppConfigurationService appConfiguration) && appConfiguration.IsInventory;

        /// <summary>
        /// The History tab of the root page, kept so code outside that page can reach it.
        /// </summary>
        public static IBottomTabViewItem HistoryBottomTab { get; set; }

        public static Thickness MenuMarginForBoRep => new Thickness(0);

        /// <summary>
        /// Amounts and points show two decimals with group separators in every app type.
        /// </summary>
        public static string GetNumberFormat(AppType appType) => "N2";

        public static RowDefinition CreateAutoRowDefinition() => new RowDefinition { Height = GridLength.Auto };

        /// <summary>
        /// Segment items of the coupon and stamp program lists: index 0 is current, 1 is past.
        /// </summary>
        public static ObservableCollection<SfSegmentItem> GetDocumentGroupList(PopupType popupType)
        {
            switch (popupType)
            {
                case PopupType.Coupons:
                    return new ObservableCollection<SfSegmentItem> { new SfSegmentItem { Text = AppResource.Active }, new SfSegmentItem { Text = AppResource.Past } };
                case PopupType.StampPrograms:
                    return new ObservableCollection<SfSegmentItem> { new SfSegmentItem { Text = AppResource.Ongoing }, new SfSegmentItem { Text = AppResource.Past } };
                default:
                    return new ObservableCollection<SfSegmentItem>();
            }
        }

        public static string GetMykadFrontFileName(WpUser user) => $"mykad_front_{user?.Id}.jpg";
        public static string GetMykadBackFileName(WpUser user) => $"mykad_back_{user?.Id}.jpg";
        public static string GetMykadPassportFileName(WpUser user) => $"passport_{user?.Id}.jpg";

        /// <summary>
        /// The support WhatsApp number comes from the cloud settings.
        /// </summary>
        public static string GetSupportPhone(IAppConfigurationService appConfiguration) => Mvx.IoCProvider.Resolve<ISettingsService>().CloudSettings.PhoneForChangingPhoneNumber;

        /// <summary>
        /// Custom API of the mobile back end that pushes a notification to one consumer of a supplier.
        /// </summary>
        public static string GetPushToConsumerUrl(string azureMobileAppUrl, Supplier supplier, WpUser user, string message, string apiKey, string title)
        {
            return $"{azureMobileAppUrl}/api/SendPushToConsumer?subdomain={Uri.EscapeDataString(supplier?.Subdomain ?? "")}&user_id={user?.Id}" +
                   $"&title={Uri.EscapeDataString(title ?? "")}&message={Uri.EscapeDataString(message ?? "")}&api_key={apiKey}";
        }
    }
}
