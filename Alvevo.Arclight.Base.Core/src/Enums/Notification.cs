/*
 * Holds push notification settings. These are the preference key for the device token, the Android
 * channel id, the platform names for iOS and Android, a template name, and one JSON template body
 * per platform. Both bodies carry the same seven $(...) placeholders.
 */
namespace Alvevo.Arclight.Base.Core.Enums
{
    public static class Notification
    {
        public const string TokenPreferenceKey = "notification_token";
        /// <summary>
        /// Unlike the constants around it, this is a settable property that starts out as
        /// "General".
        /// </summary>
        public static string AndroidGeneralChannelId { get; set; } = "General";

        public const string NotificationPlatformIOS = "Apns";
        public const string NotificationPlatformAndroid = "Fcm";

        public const string NotificationTemplateName = "genericMessage";

        /// <summary>
        /// For iOS, the text goes under "aps" as "alert", together with a default sound,
        /// content-available set to 1, and the target_* fields.
        /// </summary>
        public const string NotificationTemplateBodyIOS =
            "{\"aps\":{\"alert\":\"$(messageParam)\",\"sound\":\"default\",\"content-available\":1,\"target_subdomain\":\"$(targetSubdomain)\",\"target_view\":\"$(targetView)\",\"target_category_id\":\"$(targetCategoryId)\",\"target_category_name\":\"$(targetCategoryName)\",\"target_product_id\":\"$(targetProductId)\",\"target_order_id\":\"$(targetOrderId)\"}}";

        /// <summary>
        /// For Android, everything goes under "data", and the text is sent as "message" rather than
        /// "alert".
        /// </summary>
        public const string NotificationTemplateBodyAndroid =
            "{\"data\":{\"message\":\"$(messageParam)\",\"target_subdomain\":\"$(targetSubdomain)\",\"target_view\":\"$(targetView)\",\"target_category_id\":\"$(targetCategoryId)\",\"target_category_name\":\"$(targetCategoryName)\",\"target_product_id\":\"$(targetProductId)\",\"target_order_id\":\"$(targetOrderId)\"}}";
    }
}
