namespace Alvevo.Arclight.Base.Core.Resources {
    public partial class AppResource {
        
        public static string OfflineModeIsNowOff {
            get {
                return ResourceManager.GetString("OfflineModeIsNowOff", resourceCulture);
            }
        }
        
        public static string OfflineModeIsNowOn {
            get {
                return ResourceManager.GetString("OfflineModeIsNowOn", resourceCulture);
            }
        }
        
        public static string OfflinePayment {
            get {
                return ResourceManager.GetString("OfflinePayment", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string Okay {
            get {
                return ResourceManager.GetString("Okay", resourceCulture);
            }
        }
        
        public static string OnceYouReachThisMilestoneYouWillGet {
            get {
                return ResourceManager.GetString("OnceYouReachThisMilestoneYouWillGet", resourceCulture);
            }
        }
        
        public static string OneMonth {
            get {
                return ResourceManager.GetString("OneMonth", resourceCulture);
            }
        }
        
        public static string OneRawMaterialIsSelected {
            get {
                return ResourceManager.GetString("OneRawMaterialIsSelected", resourceCulture);
            }
        }
        
        public static string Ongoing {
            get {
                return ResourceManager.GetString("Ongoing", resourceCulture);
            }
        }
        
        public static string OnlineBanking {
            get {
                return ResourceManager.GetString("OnlineBanking", resourceCulture);
            }
        }
        
        public static string OnlyOneNewPaymentIsSupportedNow {
            get {
                return ResourceManager.GetString("OnlyOneNewPaymentIsSupportedNow", resourceCulture);
            }
        }
        
        public static string OnlyVariableProductIsSupportedNow {
            get {
                return ResourceManager.GetString("OnlyVariableProductIsSupportedNow", resourceCulture);
            }
        }
        
        public static string OnTime {
            get {
                return ResourceManager.GetString("OnTime", resourceCulture);
            }
        }
        
        public static string Oops {
            get {
                return ResourceManager.GetString("Oops", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpensDaily {
            get {
                return ResourceManager.GetString("OpensDaily", resourceCulture);
            }
        }
        
        public static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        public static string OrderAgain {
            get {
                return ResourceManager.GetString("OrderAgain", resourceCulture);
            }
        }
        
        public static string OrderConfirmation {
            get {
                return ResourceManager.GetString("OrderConfirmation", resourceCulture);
            }
        }
        
        public static string OrderDateFormat {
            get {
                return ResourceManager.GetString("OrderDateFormat", resourceCulture);
            }
        }
        
        public static string OrderDeliveryMinimumOrderValidatorMessage {
            get {
                return ResourceManager.GetString("OrderDeliveryMinimumOrderValidatorMessage", resourceCulture);
            }
        }
        
        public static string OrderDetails {
            get {
                return ResourceManager.GetString("OrderDetails", resourceCulture);
            }
        }
        
        public static string OrderDoesntExist {
            get {
                return ResourceManager.GetString("OrderDoesntExist", resourceCulture);
            }
        }
        
        public static string Ordered {
            get {
                return ResourceManager.GetString("Ordered", resourceCulture);
            }
        }
        
        public static string OrderFreeShippingMinimumOrderValidatorMessage {
            get {
                return ResourceManager.GetString("OrderFreeShippingMinimumOrderValidatorMessage", resourceCulture);
            }
        }
        
        public static string OrderHistory {
            get {
                return ResourceManager.GetString("OrderHistory", resourceCulture);
            }
        }
        
        public static string OrderID {
            get {
                return ResourceManager.GetString("OrderID", resourceCulture);
            }
        }
        
        public static string OrderIdTextFormat {
            get {
                return ResourceManager.GetString("OrderIdTextFormat", resourceCulture);
            }
        }
        
        public static string OrderIsFailedDelivered {
            get {
                return ResourceManager.GetString("OrderIsFailedDelivered", resourceCulture);
            }
        }
        
        public static string OrderIsFullyTransferred {
            get {
                return ResourceManager.GetString("OrderIsFullyTransferred", resourceCulture);
            }
        }
        
        public static string OrderIsNotDelivered {
            get {
                return ResourceManager.GetString("OrderIsNotDelivered", resourceCulture);
            }
        }
        
        public static string OrderIsReceived {
            get {
                return ResourceManager.GetString("OrderIsReceived", resourceCulture);
            }
        }
        
        public static string OrderIsReceivedMessage {
            get {
                return ResourceManager.GetString("OrderIsReceivedMessage", resourceCulture);
            }
        }
        
        public static string OrderIsShipped {
            get {
                return ResourceManager.GetString("OrderIsShipped", resourceCulture);
            }
        }
        
        public static string OrderIsShippedMessage {
            get {
                return ResourceManager.GetString("OrderIsShippedMessage", resourceCulture);
            }
        }
        
        public static string OrderItemsApproval {
            get {
                return ResourceManager.GetString("OrderItemsApproval", resourceCulture);
            }
        }
        
        public static string OrderPdf {
            get {
                return ResourceManager.GetString("OrderPdf", resourceCulture);
            }
        }
        
        public static string OrderPlaced {
            get {
                return ResourceManager.GetString("OrderPlaced", resourceCulture);
            }
        }
        
        public static string OrderPlacingFailedDueToInternetMessage {
            get {
                return ResourceManager.GetString("OrderPlacingFailedDueToInternetMessage", resourceCulture);
            }
        }
        
        public static string OrderPrompt {
            get {
                return ResourceManager.GetString("OrderPrompt", resourceCulture);
            }
        }
        
        public static string OrderQuantity {
            get {
                return ResourceManager.GetString("OrderQuantity", resourceCulture);
            }
        }
        
        public static string OrdersAreFullyTransferred {
            get {
                return ResourceManager.GetString("OrdersAreFullyTransferred", resourceCulture);
            }
        }
        
        public static string OrdersAreReceived {
            get {
                return ResourceManager.GetString("OrdersAreReceived", resourceCulture);
            }
        }
        
        public static string OrdersAreReceivedMessage {
            get {
                return ResourceManager.GetString("OrdersAreReceivedMessage", resourceCulture);
            }
        }
        
        public static string OrdersAreShipped {
            get {
                return ResourceManager.GetString("OrdersAreShipped", resourceCulture);
            }
        }
        
        public static string OrdersAreShippedMessage {
            get {
                return ResourceManager.GetString("OrdersAreShippedMessage", resourceCulture);
            }
        }
        
        public static string OrderStatus {
            get {
                return ResourceManager.GetString("OrderStatus", resourceCulture);
            }
        }
        
        public static string OrderSuccessfullyCreatedMessage {
            get {
                return ResourceManager.GetString("OrderSuccessfullyCreatedMessage", resourceCulture);
            }
        }
        
        public static string OrderSuccessfullyPlacedMessage {
            get {
                return ResourceManager.GetString("OrderSuccessfullyPlacedMessage", resourceCulture);
            }
        }
        
        public static string OrdersUpdatedFailed {
            get {
                return ResourceManager.GetString("OrdersUpdatedFailed", resourceCulture);
            }
        }
        
        public static string OrdersUpdatedSuccessful {
            get {
                return ResourceManager.GetString("OrdersUpdatedSuccessful", resourceCulture);
            }
        }
        
        public static string OrderUpdatedFailedNoInternet {
            get {
                return ResourceManager.GetString("OrderUpdatedFailedNoInternet", resourceCulture);
            }
        }
        
        public static string OrderUpdatedSuccessful {
            get {
                return ResourceManager.GetString("OrderUpdatedSuccessful", resourceCulture);
            }
        }
        
        public static string OriginalPrice {
            get {
                return ResourceManager.GetString("OriginalPrice", resourceCulture);
            }
        }
        
        public static string OtherMilk {
            get {
                return ResourceManager.GetString("OtherMilk", resourceCulture);
            }
        }
        
        public static string Others {
            get {
                return ResourceManager.GetString("Others", resourceCulture);
            }
        }
        
        public static string OTP {
            get {
                return ResourceManager.GetString("OTP", resourceCulture);
            }
        }
        
        public static string Out {
            get {
                return ResourceManager.GetString("Out", resourceCulture);
            }
        }
        
        public static string OutletNotOpenToday {
            get {
                return ResourceManager.GetString("OutletNotOpenToday", resourceCulture);
            }
        }
        
        public static string OutletPermanentlyClosed {
            get {
                return ResourceManager.GetString("OutletPermanentlyClosed", resourceCulture);
            }
        }
        
        public static string OutletTemporaryClosedRenovation {
            get {
                return ResourceManager.GetString("OutletTemporaryClosedRenovation", resourceCulture);
            }
        }
        
        public static string OutOfStock {
            get {
                return ResourceManager.GetString("OutOfStock", resourceCulture);
            }
        }
        
        public static string Outstanding {
            get {
                return ResourceManager.GetString("Outstanding", resourceCulture);
            }
        }
        
        public static string OutstandingAmount {
            get {
                return ResourceManager.GetString("OutstandingAmount", resourceCulture);
            }
        }
        
        public static string OutstandingDocuments {
            get {
                return ResourceManager.GetString("OutstandingDocuments", resourceCulture);
            }
        }
        
        public static string Overdue {
            get {
                return ResourceManager.GetString("Overdue", resourceCulture);
            }
        }
        
        public static string OverdueDays {
            get {
                return ResourceManager.GetString("OverdueDays", resourceCulture);
            }
        }
        
        public static string OverdueInvoice {
            get {
                return ResourceManager.GetString("OverdueInvoice", resourceCulture);
            }
        }
        
        public static string OverdueLimit {
            get {
                return ResourceManager.GetString("OverdueLimit", resourceCulture);
            }
        }
        
        public static string Overview {
            get {
                return ResourceManager.GetString("Overview", resourceCulture);
            }
        }
        
        public static string PackedAt {
            get {
                return ResourceManager.GetString("PackedAt", resourceCulture);
            }
        }
        
        public static string PackedBy {
            get {
                return ResourceManager.GetString("PackedBy", resourceCulture);
            }
        }
        
        public static string Paid {
            get {
                return ResourceManager.GetString("Paid", resourceCulture);
            }
        }
        
        public static string PaidWith {
            get {
                return ResourceManager.GetString("PaidWith", resourceCulture);
            }
        }
        
        public static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        public static string PartiallyTransferred {
            get {
                return ResourceManager.GetString("PartiallyTransferred", resourceCulture);
            }
        }
        
        public static string Participant {
            get {
                return ResourceManager.GetString("Participant", resourceCulture);
            }
        }
        
        public static string ParticipateStampSuccessMessage {
            get {
                return ResourceManager.GetString("ParticipateStampSuccessMessage", resourceCulture);
            }
        }
        
        public static string Past {
            get {
                return ResourceManager.GetString("Past", resourceCulture);
            }
        }
        
        public static string PastCoupon {
            get {
                return ResourceManager.GetString("PastCoupon", resourceCulture);
            }
        }
        
        public static string PauseAccountActivity {
            get {
                return ResourceManager.GetString("PauseAccountActivity", resourceCulture);
            }
        }
        
        public static string PauseAccountActivityMessage {
            get {
                return ResourceManager.GetString("PauseAccountActivityMessage", resourceCulture);
            }
        }
        
        public static string PauseAccountSuccessful {
            get {
                return ResourceManager.GetString("PauseAccountSuccessful", resourceCulture);
            }
        }
        
        public static string Pay {
            get {
                return ResourceManager.GetString("Pay", resourceCulture);
            }
        }
        
        public static string PayingFor {
            get {
                return ResourceManager.GetString("PayingFor", resourceCulture);
            }
        }
        
        public static string PayingForInvoice {
            get {
                return ResourceManager.GetString("PayingForInvoice", resourceCulture);
            }
        }
        
        public static string PayingWith {
            get {
                return ResourceManager.GetString("PayingWith", resourceCulture);
            }
        }
        
        public static string PayLater {
            get {
                return ResourceManager.GetString("PayLater", resourceCulture);
            }
        }
        
        public static string Payment {
            get {
                return ResourceManager.GetString("Payment", resourceCulture);
            }
        }
        
        public static string PaymentAmount {
            get {
                return ResourceManager.GetString("PaymentAmount", resourceCulture);
            }
        }
        
        public static string PaymentAmountLessThanNotAllowedByPaymentProvider {
            get {
                return ResourceManager.GetString("PaymentAmountLessThanNotAllowedByPaymentProvider", resourceCulture);
            }
        }
        
        public static string PaymentApproval {
            get {
                return ResourceManager.GetString("PaymentApproval", resourceCulture);
            }
        }
        
        public static string PaymentCollectionSummary {
            get {
                return ResourceManager.GetString("PaymentCollectionSummary", resourceCulture);
            }
        }
        
        public static string PaymentComplete {
            get {
                return ResourceManager.GetString("PaymentComplete", resourceCulture);
            }
        }
        
        public static string PaymentCompleteAndAwaitingForReview {
            get {
                return ResourceManager.GetString("PaymentCompleteAndAwaitingForReview", resourceCulture);
            }
        }
        
        public static string PaymentConfirmation {
            get {
                return ResourceManager.GetString("PaymentConfirmation", resourceCulture);
            }
        }
        
        public static string PaymentCount {
            get {
                return ResourceManager.GetString("PaymentCount", resourceCulture);
            }
        }
        
        public static string PaymentCreated {
            get {
                return ResourceManager.GetString("PaymentCreated", resourceCulture);
            }
        }
        
        public static string PaymentDate {
            get {
                return ResourceManager.GetString("PaymentDate", resourceCulture);
            }
        }
        
        public static string PaymentDocumentNumbers {
            get {
                return ResourceManager.GetString("PaymentDocumentNumbers", resourceCulture);
            }
        }
        
        public static string PaymentExceeded {
            get {
                return ResourceManager.GetString("PaymentExceeded", resourceCulture);
            }
        }
        
        public static string PaymentFailed {
            get {
                return ResourceManager.GetString("PaymentFailed", resourceCulture);
            }
        }
        
        public static string PaymentFailedMessage {
            get {
                return ResourceManager.GetString("PaymentFailedMessage", resourceCulture);
            }
        }
        
        public static string PaymentLinkAdditionalText {
            get {
                return ResourceManager.GetString("PaymentLinkAdditionalText", resourceCulture);
            }
        }
        
        public static string PaymentList {
            get {
                return ResourceManager.GetString("PaymentList", resourceCulture);
            }
        }
        
        public static string PaymentMethod {
            get {
                return ResourceManager.GetString("PaymentMethod", resourceCulture);
            }
        }
        
        public static string PaymentNeeded {
            get {
                return ResourceManager.GetString("PaymentNeeded", resourceCulture);
            }
        }
        
        public static string PaymentPdf {
            get {
                return ResourceManager.GetString("PaymentPdf", resourceCulture);
            }
        }
        
        public static string Payments {
            get {
                return ResourceManager.GetString("Payments", resourceCulture);
            }
        }
        
        public static string PaymentSuccessful {
            get {
                return ResourceManager.GetString("PaymentSuccessful", resourceCulture);
            }
        }
        
        public static string PaymentSuccessfullyCreatedMessage {
            get {
                return ResourceManager.GetString("PaymentSuccessfullyCreatedMessage", resourceCulture);
            }
        }
        
        public static string PaymentSummary {
            get {
                return ResourceManager.GetString("PaymentSummary", resourceCulture);
            }
        }
        
        public static string PaymentSummaryPdf {
            get {
                return ResourceManager.GetString("PaymentSummaryPdf", resourceCulture);
            }
        }
        
        public static string PayNow {
            get {
                return ResourceManager.GetString("PayNow", resourceCulture);
            }
        }
        
        public static string Pediasure {
            get {
                return ResourceManager.GetString("Pediasure", resourceCulture);
            }
        }
        
        public static string Pending {
            get {
                return ResourceManager.GetString("Pending", resourceCulture);
            }
        }
        
        public static string PendingApproval {
            get {
                return ResourceManager.GetString("PendingApproval", resourceCulture);
            }
        }
        
        public static string PendingApprovalAmount {
            get {
                return ResourceManager.GetString("PendingApprovalAmount", resourceCulture);
            }
        }
        
        public static string PendingApprovalWarningEnd {
            get {
                return ResourceManager.GetString("PendingApprovalWarningEnd", resourceCulture);
            }
        }
        
        public static string PendingApprovalWarningStart {
            get {
                return ResourceManager.GetString("PendingApprovalWarningStart", resourceCulture);
            }
        }
        
        public static string PendingOrder {
            get {
                return ResourceManager.GetString("PendingOrder", resourceCulture);
            }
        }
        
        public static string PendingOrderIsNotSupported {
            get {
                return ResourceManager.GetString("PendingOrderIsNotSupported", resourceCulture);
            }
        }
        
        public static string PendingOrderSuccessfullyPlacedMessage {
            get {
                return ResourceManager.GetString("PendingOrderSuccessfullyPlacedMessage", resourceCulture);
            }
        }
        
        public static string PendingPayment {
            get {
                return ResourceManager.GetString("PendingPayment", resourceCulture);
            }
        }
        
        public static string PerformTask {
            get {
                return ResourceManager.GetString("PerformTask", resourceCulture);
            }
        }
        
        public static string Person {
            get {
                return ResourceManager.GetString("Person", resourceCulture);
            }
        }
        
        public static string PersonalInformation {
            get {
                return ResourceManager.GetString("PersonalInformation", resourceCulture);
            }
        }
        
        public static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }
        
        public static string PhoneIsNotValid {
            get {
                return ResourceManager.GetString("PhoneIsNotValid", resourceCulture);
            }
        }
        
        public static string PhoneIsUsedInBoDirectDescription {
            get {
                return ResourceManager.GetString("PhoneIsUsedInBoDirectDescription", resourceCulture);
            }
        }
        
        public static string PhoneIsUsedInBoDirectTitle {
            get {
                return ResourceManager.GetString("PhoneIsUsedInBoDirectTitle", resourceCulture);
            }
        }
        
        public static string PhoneNumber {
            get {
                return ResourceManager.GetString("PhoneNumber", resourceCulture);
            }
        }
        
        public static string PhoneNumberExample {
            get {
                return ResourceManager.GetString("PhoneNumberExample", resourceCulture);
            }
        }
        
        public static string PhoneVerification {
            get {
                return ResourceManager.GetString("PhoneVerification", resourceCulture);
            }
        }
        
        public static string PhoneVerificationStatus {
            get {
                return ResourceManager.GetString("PhoneVerificationStatus", resourceCulture);
            }
        }
        
        public static string PhotoCapturedError {
            get {
                return ResourceManager.GetString("PhotoCapturedError", resourceCulture);
            }
        }
        
        public static string PickedUpBy {
            get {
                return ResourceManager.GetString("PickedUpBy", resourceCulture);
            }
        }
        
        public static string PickPhotoIsNotSupportedOnThisDevice {
            get {
                return ResourceManager.GetString("PickPhotoIsNotSupportedOnThisDevice", resourceCulture);
            }
        }
        
        public static string Pickup {
            get {
                return ResourceManager.GetString("Pickup", resourceCulture);
            }
        }
        
        public static string PickupDate {
            get {
                return ResourceManager.GetString("PickupDate", resourceCulture);
            }
        }
        
        public static string PickupDateErrorMessage {
            get {
                return ResourceManager.GetString("PickupDateErrorMessage", resourceCulture);
            }
        }
        
        public static string PickupDateTimeDefaultLabel {
            get {
                return ResourceManager.GetString("PickupDateTimeDefaultLabel", resourceCulture);
            }
        }
        
        public static string PickupLocation {
            get {
                return ResourceManager.GetString("PickupLocation", resourceCulture);
            }
        }
        
        public static string PickupTime {
            get {
                return ResourceManager.GetString("PickupTime", resourceCulture);
            }
        }
        
        public static string PickupTimeErrorMessage {
            get {
                return ResourceManager.GetString("PickupTimeErrorMessage", resourceCulture);
            }
        }
        
        public static string PlaceOrder {
            get {
                return ResourceManager.GetString("PlaceOrder", resourceCulture);
            }
        }
        
        public static string PlaceThisOrderAgain {
            get {
                return ResourceManager.GetString("PlaceThisOrderAgain", resourceCulture);
            }
        }
        
        public static string PlaceThisOrderAgainQuestion {
            get {
                return ResourceManager.GetString("PlaceThisOrderAgainQuestion", resourceCulture);
            }
        }
        
        public static string PlacingOrderMessage {
            get {
                return ResourceManager.GetString("PlacingOrderMessage", resourceCulture);
            }
        }
        
        public static string Planogram {
            get {
                return ResourceManager.GetString("Planogram", resourceCulture);
            }
        }
        
        public static string PlatformFee {
            get {
                return ResourceManager.GetString("PlatformFee", resourceCulture);
            }
        }
        
        public static string PleaseAddItems {
            get {
                return ResourceManager.GetString("PleaseAddItems", resourceCulture);
            }
        }
        
        public static string PleaseCompleteAddons {
            get {
                return ResourceManager.GetString("PleaseCompleteAddons", resourceCulture);
            }
        }
        
        public static string PleaseFillFieldFormat {
            get {
                return ResourceManager.GetString("PleaseFillFieldFormat", resourceCulture);
            }
        }
        
        public static string PleaseFillInBatchNumberForEveryLineItem {
            get {
                return ResourceManager.GetString("PleaseFillInBatchNumberForEveryLineItem", resourceCulture);
            }
        }
        
        public static string PleaseFillInPickupDetails {
            get {
                return ResourceManager.GetString("PleaseFillInPickupDetails", resourceCulture);
            }
        }
        
        public static string PleaseInputValidQuantity {
            get {
                return ResourceManager.GetString("PleaseInputValidQuantity", resourceCulture);
            }
        }
        
        public static string PleaseLetRetailerScanThisQrCode {
            get {
                return ResourceManager.GetString("PleaseLetRetailerScanThisQrCode", resourceCulture);
            }
        }
        
        public static string PleasePerformAStockCountFirst {
            get {
                return ResourceManager.GetString("PleasePerformAStockCountFirst", resourceCulture);
            }
        }
        
        public static string PleaseRefreshThePage {
            get {
                return ResourceManager.GetString("PleaseRefreshThePage", resourceCulture);
            }
        }
        
        public static string PleaseScanValidQr {
            get {
                return ResourceManager.GetString("PleaseScanValidQr", resourceCulture);
            }
        }
        
        public static string PleaseSelect {
            get {
                return ResourceManager.GetString("PleaseSelect", resourceCulture);
            }
        }
        
        public static string PleaseSelectACustomer {
            get {
                return ResourceManager.GetString("PleaseSelectACustomer", resourceCulture);
            }
        }
        
        public static string PleaseSelectADate {
            get {
                return ResourceManager.GetString("PleaseSelectADate", resourceCulture);
            }
        }
        
        public static string PleaseSelectADriver {
            get {
                return ResourceManager.GetString("PleaseSelectADriver", resourceCulture);
            }
        }
        
        public static string PleaseSelectDeliveryAddress {
            get {
                return ResourceManager.GetString("PleaseSelectDeliveryAddress", resourceCulture);
            }
        }
        
        public static string PleaseSelectLocation {
            get {
                return ResourceManager.GetString("PleaseSelectLocation", resourceCulture);
            }
        }
        
        public static string PleaseSelectPaymentMethod {
            get {
                return ResourceManager.GetString("PleaseSelectPaymentMethod", resourceCulture);
            }
        }
        
        public static string PleaseWaitAMoment {
            get {
                return ResourceManager.GetString("PleaseWaitAMoment", resourceCulture);
            }
        }
        
        public static string PleaseWaitWhileAppInitialize {
            get {
                return ResourceManager.GetString("PleaseWaitWhileAppInitialize", resourceCulture);
            }
        }
        
        public static string Points {
            get {
                return ResourceManager.GetString("Points", resourceCulture);
            }
        }
        
        public static string PointsActivity {
            get {
                return ResourceManager.GetString("PointsActivity", resourceCulture);
            }
        }
        
        public static string PointsEarned {
            get {
                return ResourceManager.GetString("PointsEarned", resourceCulture);
            }
        }
        
        public static string PointsFormat {
            get {
                return ResourceManager.GetString("PointsFormat", resourceCulture);
            }
        }
        
        public static string PointsToRedeemTheItems {
            get {
                return ResourceManager.GetString("PointsToRedeemTheItems", resourceCulture);
            }
        }
        
        public static string PointsUsed {
            get {
                return ResourceManager.GetString("PointsUsed", resourceCulture);
            }
        }
        
        public static string PONumber {
            get {
                return ResourceManager.GetString("PONumber", resourceCulture);
            }
        }
        
        public static string PoorInternetConnection {
            get {
                return ResourceManager.GetString("PoorInternetConnection", resourceCulture);
            }
        }
        
        public static string Postcode {
            get {
                return ResourceManager.GetString("Postcode", resourceCulture);
            }
        }
        
        public static string PostDocument {
            get {
                return ResourceManager.GetString("PostDocument", resourceCulture);
            }
        }
        
        public static string PostDocumentAsInvoiceMessage {
            get {
                return ResourceManager.GetString("PostDocumentAsInvoiceMessage", resourceCulture);
            }
        }
        
        public static string PreferredDeliveryDate {
            get {
                return ResourceManager.GetString("PreferredDeliveryDate", resourceCulture);
            }
        }
        
        public static string PreferredMethod {
            get {
                return ResourceManager.GetString("PreferredMethod", resourceCulture);
            }
        }
        
        public static string Premium {
            get {
                return ResourceManager.GetString("Premium", resourceCulture);
            }
        }
        
        public static string PremiumExclusive {
            get {
                return ResourceManager.GetString("PremiumExclusive", resourceCulture);
            }
        }
        
        public static string PremiumMember {
            get {
                return ResourceManager.GetString("PremiumMember", resourceCulture);
            }
        }
        
        public static string PremiumRegistration {
            get {
                return ResourceManager.GetString("PremiumRegistration", resourceCulture);
            }
        }
        
        public static string PrepaidCredits {
            get {
                return ResourceManager.GetString("PrepaidCredits", resourceCulture);
            }
        }
        
        public static string PreviewAsPDF {
            get {
                return ResourceManager.GetString("PreviewAsPDF", resourceCulture);
            }
        }
        
        public static string PreviewPDF {
            get {
                return ResourceManager.GetString("PreviewPDF", resourceCulture);
            }
        }
        
        public static string PriceApproval {
            get {
                return ResourceManager.GetString("PriceApproval", resourceCulture);
            }
        }
        
        public static string PriceApprovalItemNotAvailableToAddToCart {
            get {
                return ResourceManager.GetString("PriceApprovalItemNotAvailableToAddToCart", resourceCulture);
            }
        }
        
        public static string PriceBook {
            get {
                return ResourceManager.GetString("PriceBook", resourceCulture);
            }
        }
        
        public static string PriceCheck {
            get {
                return ResourceManager.GetString("PriceCheck", resourceCulture);
            }
        }
        
        public static string PriceDisplayFormat {
            get {
                return ResourceManager.GetString("PriceDisplayFormat", resourceCulture);
            }
        }
        
        public static string PriceDisplayOnceItemSelected {
            get {
                return ResourceManager.GetString("PriceDisplayOnceItemSelected", resourceCulture);
            }
        }
        
        public static string PriceEdit {
            get {
                return ResourceManager.GetString("PriceEdit", resourceCulture);
            }
        }
        
        public static string PriceEditApproval {
            get {
                return ResourceManager.GetString("PriceEditApproval", resourceCulture);
            }
        }
        
        public static string PriceHistory {
            get {
                return ResourceManager.GetString("PriceHistory", resourceCulture);
            }
        }
        
        public static string PriceVariance {
            get {
                return ResourceManager.GetString("PriceVariance", resourceCulture);
            }
        }
        
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string Printing {
            get {
                return ResourceManager.GetString("Printing", resourceCulture);
            }
        }
        
        public static string PrintingComplete {
            get {
                return ResourceManager.GetString("PrintingComplete", resourceCulture);
            }
        }
        
        public static string PrintingFailed {
            get {
                return ResourceManager.GetString("PrintingFailed", resourceCulture);
            }
        }
        
        public static string PrintingFailedMessage {
            get {
                return ResourceManager.GetString("PrintingFailedMessage", resourceCulture);
            }
        }
        
        public static string PrintOut {
            get {
                return ResourceManager.GetString("PrintOut", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string Proceed {
            get {
                return ResourceManager.GetString("Proceed", resourceCulture);
            }
        }
        
        public static string ProceedWithoutAddedPaymentMessage {
            get {
                return ResourceManager.GetString("ProceedWithoutAddedPaymentMessage", resourceCulture);
            }
        }
        
        public static string Product {
            get {
                return ResourceManager.GetString("Product", resourceCulture);
            }
        }
        
        public static string ProductCentricView {
            get {
                return ResourceManager.GetString("ProductCentricView", resourceCulture);
            }
        }
        
        public static string ProductDescription {
            get {
                return ResourceManager.GetString("ProductDescription", resourceCulture);
            }
        }
        
        public static string ProductDetails {
            get {
                return ResourceManager.GetString("ProductDetails", resourceCulture);
            }
        }
        
        public static string ProductDoesntExist {
            get {
                return ResourceManager.GetString("ProductDoesntExist", resourceCulture);
            }
        }
        
        public static string ProductDownloadAlertMessage {
            get {
                return ResourceManager.GetString("ProductDownloadAlertMessage", resourceCulture);
            }
        }
        
        public static string ProductDownloadAlertTitle {
            get {
                return ResourceManager.GetString("ProductDownloadAlertTitle", resourceCulture);
            }
        }
        
        public static string ProductGroup {
            get {
                return ResourceManager.GetString("ProductGroup", resourceCulture);
            }
        }
        
        public static string ProductImage {
            get {
                return ResourceManager.GetString("ProductImage", resourceCulture);
            }
        }
        
        public static string ProductIsAddedUpdated {
            get {
                return ResourceManager.GetString("ProductIsAddedUpdated", resourceCulture);
            }
        }
        
        public static string ProductLicense {
            get {
                return ResourceManager.GetString("ProductLicense", resourceCulture);
            }
        }
        
        public static string ProductLicenseBlockedMessage {
            get {
                return ResourceManager.GetString("ProductLicenseBlockedMessage", resourceCulture);
            }
        }
        
        public static string ProductLicenseExpired {
            get {
                return ResourceManager.GetString("ProductLicenseExpired", resourceCulture);
            }
        }
        
        public static string ProductNoInvoiceDocument {
            get {
                return ResourceManager.GetString("ProductNoInvoiceDocument", resourceCulture);
            }
        }
        
        public static string ProductNotFound {
            get {
                return ResourceManager.GetString("ProductNotFound", resourceCulture);
            }
        }
        
        public static string ProductNotFoundMessage {
            get {
                return ResourceManager.GetString("ProductNotFoundMessage", resourceCulture);
            }
        }
        
        public static string Products {
            get {
                return ResourceManager.GetString("Products", resourceCulture);
            }
        }
        
        public static string ProductsNotLoadedMessage {
            get {
                return ResourceManager.GetString("ProductsNotLoadedMessage", resourceCulture);
            }
        }
        
        public static string ProductSplitGroupErrorMessage {
            get {
                return ResourceManager.GetString("ProductSplitGroupErrorMessage", resourceCulture);
            }
        }
        
        public static string ProductSubclass {
            get {
                return ResourceManager.GetString("ProductSubclass", resourceCulture);
            }
        }
        
        public static string ProductTradeAgreements {
            get {
                return ResourceManager.GetString("ProductTradeAgreements", resourceCulture);
            }
        }
        
        public static string ProductVisibility {
            get {
                return ResourceManager.GetString("ProductVisibility", resourceCulture);
            }
        }
        
        public static string ProductVisibilityErrorMessage {
            get {
                return ResourceManager.GetString("ProductVisibilityErrorMessage", resourceCulture);
            }
        }
        
        public static string ProductWithThisSkuCannotBeFound {
            get {
                return ResourceManager.GetString("ProductWithThisSkuCannotBeFound", resourceCulture);
            }
        }
        
        public static string ProformaInvoice {
            get {
                return ResourceManager.GetString("ProformaInvoice", resourceCulture);
            }
        }
        
        public static string ProformaInvoiceInvalidCombinationMessage {
            get {
                return ResourceManager.GetString("ProformaInvoiceInvalidCombinationMessage", resourceCulture);
            }
        }
    }
}
