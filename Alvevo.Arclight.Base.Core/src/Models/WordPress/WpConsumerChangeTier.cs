/*
 * Tier change request as exchanged in JSON, with supporting information, attachments and a status
 * string. Status checks trim the status and ignore case. The derived tier name is Premium only
 * when the request asks for Premium and is approved; any other combination yields General. The
 * internal setters write enum names into the original and new value fields.
 */
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerChangeTier
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("requested_for")]
        public int RequestedFor { get; set; }

        [JsonProperty("original_value")]
        public string Originalvalue { get; set; }

        [JsonProperty("new_value")]
        public string NewValue { get; set; }

        [JsonProperty("supporting_information")]
        public WpSupportingInformation SupportingInformation { get; set; }

        [JsonProperty("attachments")]
        public System.Collections.Generic.List<WpAttachment> Attachments { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonIgnore]
        public bool IsPendingStatus => IsStatusEquals("pending");

        /// <summary>
        /// A null status counts as empty, so every status check is false. Surrounding spaces are
        /// ignored, so " Approved " matches approved.
        /// </summary>
        private bool IsStatusEquals(string compared)
        {
            return (Status ?? "").Trim().Equals(compared, StringComparison.OrdinalIgnoreCase);
        }

        [JsonIgnore]
        public bool IsApproved => IsStatusEquals("approved");

        [JsonIgnore]
        public bool IsPremiumApproved => IsRequestingPremium && IsApproved;

        /// <summary>
        /// Unlike Status, NewValue is not trimmed, so " Premium" with a leading space is not a
        /// Premium request.
        /// </summary>
        [JsonIgnore]
        private bool IsRequestingPremium => (NewValue ?? "").Equals("Premium", StringComparison.OrdinalIgnoreCase);

        [JsonIgnore]
        public string TierName
        {
            get
            {
                // Example: NewValue premium with status pending gives General; the same value with
                // status APPROVED gives Premium.
                if (!IsPremiumApproved)
                {
                    return "General";
                }

                return "Premium";
            }
        }

        internal void SetOriginalvalue(NorroVoEnum value)
        {
            Originalvalue = value.ToString();
        }

        internal void SetNewvalue(NorroVoEnum value)
        {
            NewValue = value.ToString();
        }
    }
}
