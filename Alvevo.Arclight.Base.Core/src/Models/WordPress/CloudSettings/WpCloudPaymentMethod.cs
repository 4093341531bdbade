/*
 * Describes one payment method: its name and slug, plus flags for whether it is enabled, needs
 * approval or allows backdating. Further flags say whether it requires a document number, a
 * payment date or proof of payment. Every flag is a plain bool, so an absent key reads as false.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudPaymentMethod
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }
        [JsonProperty("requires_approval")] public bool RequiresApproval { get; set; }
        [JsonProperty("backdating_enabled")] public bool BackdatingEnabled { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("requires_document_number")] public bool RequiresDocumentNumber { get; set; }
        [JsonProperty("requires_payment_date")] public bool RequiresPaymentDate { get; set; }
        [JsonProperty("requires_proof_of_payment")] public bool RequiresProofOfPayment { get; set; }
    }
}
