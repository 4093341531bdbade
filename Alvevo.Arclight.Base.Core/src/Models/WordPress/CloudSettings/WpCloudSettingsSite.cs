namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Site Settings
    /// </summary>
    public class WpCloudSettingsSite
    {
        /// <summary>
        /// Documents Letterhead
        /// */[doc->SELECT->select->uploader-year/letterhead 2560 x 2150]
        /// [json=documents_letter_head]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("documents_letter_head")]
        public WpSiteImage DocumentsLetterHead { get; set; }

        /// <summary>
        /// Enable Concurrent Logins
        /// */[doc->checkbox]
        /// [json=enable_concurrent_logins]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_concurrent_logins")]
        public bool EnableConcurrentLogins { get; set; }


        /// <summary>
        /// */[doc->textfield]
        /// [title->Annoucement Bar Text]
        /// [json=annoucement_bar_text]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("annoucement_bar_text")]
        public string AnnouncementBarText { get; set; }

        
        /// <summary>
        /// Maps "enable_omni", which is false when the key is absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_omni")]
        public bool EnableOmni { get; set; }
    }
}
