/*
 * Describes one configurable document view as read from JSON: its code, name, object type,
 * statuses, annotation columns, filters, sorts and widgets. The string constants give fixed codes
 * and filter-type values, kept beside the model so other code can compare against them rather than
 * repeat literals. Filters reuse the annotation type, so a filter carries the same name, data
 * mapping and display type as a column.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Services;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentView
    {
        public const string MultiSelectFilterTypeString = "multi_select";
        public const string DateRangeFilterTypeString = "date_range";
        /// <summary>
        /// Values such as this one and TransferStatusString are readable labels with spaces, while
        /// the FilterTypeString constants are snake_case type codes, so the two kinds are not
        /// interchangeable.
        /// </summary>
        public const string PaymentMethodString = "Payment Method";
        public const string RepresentativeMultiselect = "representative_multi_select";
        public const string DriverMultiSelect = "driver_multi_select";
        public const string TripOfDayMultiSelect = "trip_of_day_multi_select";

        public const string StockCountCode = "stock_count";
        public const string DocumentsCode = "documents";

        public const string TransferStatusString = "Transfer Status";
        public const string TransferStatusMultiSelectFilterTypeString = "transfer_status_multi_select";
        public const string PackStatusString = "Pack Status";
        public const string PackStatusMultiSelectFilterTypeString = "pack_status_multi_select";
        public const string ToggleMultiSelectFilterTypeString = "toggle_multi_select";

        public const string TripCode = "trip";
        public const string UntransferredCode = "untransferred";
        public const string PartiallyTransferredCode = "partially_transferred";
        public const string FullyTransferredCode = "fully_transferred";
        public const string UnpackedCode = "unpacked";
        public const string FullyPackedCode = "fully_packed";
        public const string PaymentOweCode = "payment_owe";
        public const string PaymentHaveCode = "payment_have";

        public const string ActivityAll = "activity_all";
        public const string ActivityCheckIn = "activity_check_in";
        public const string ActivityCheckOut = "activity_check_out";
        public const string ActivityTakePhoto = "activity_take_photo";
        public const string ActivityTakeNote = "activity_take_note";
        /// <summary>
        /// Lists the five activity codes in a fixed order, with the catch-all ActivityAll first;
        /// the array is built once, when the class is first used.
        /// </summary>
        public static readonly string[] ActivityTypes = new[]
            {ActivityAll, ActivityCheckIn, ActivityCheckOut, ActivityTakePhoto, ActivityTakeNote};

        public const string TripFlattenDocumentView = "trip_flatten_document_view";
        public const string TripView = "trip_view";
        /// <summary>
        /// Groups the two trip view codes so that callers can test membership with one lookup
        /// instead of two comparisons.
        /// </summary>
        public static readonly string[] TripTypes = new[]
            {TripFlattenDocumentView, TripView};

        public const string ReadyForPlanning = "ready_for_planning";

        public const string PriceApprovalStatusString = "Approval Status";
        public const string PriceApprovalStatusMultiSelectFilterTypeString = "price_approval_status_multi_select";

        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("Name")] public string Name { get; set; }
        [JsonProperty("object_type")] public string ObjectType { get; set; }
        [JsonProperty("statuses")] public IList<WpCloudDocumentViewStatus> Statuses { get; set; }
        [JsonProperty("annotations")] public IList<WpCloudDocumentViewAnnotation> Annotations { get; set; }

        /// <summary>
        /// Read from the filter_by key as annotation entries, not as a separate filter type, so any
        /// change to the annotation shape also changes filters.
        /// </summary>
        [JsonProperty("filter_by")]
        public IList<WpCloudDocumentViewAnnotation> Filters { get; set; }

        [JsonProperty("sort_by")] public IList<WpCloudDocumentViewSortBy> Sorts { get; set; }
        [JsonProperty("widgets")] public IList<WpCloudDocumentViewWidget> Widgets { get; set; }
    }
}
