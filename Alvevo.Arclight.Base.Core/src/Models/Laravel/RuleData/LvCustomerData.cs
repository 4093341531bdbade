/*
 * Rule settings attached to a task question and read from JSON: reference images, the allowed
 * image and PDF sources, dropdown options, a reference price and an enable flag. When a field is
 * missing, the non-nullable members default to false or zero.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Laravel.RuleData
{
    public class LvCustomerData
    {
        [JsonProperty("reference_images")] public IList<LvReferenceImage> ReferenceImage { get; set; }
        [JsonProperty("allow_image_from_camera")] public bool AllowImageFromCamera { get; set; }
        [JsonProperty("allow_image_from_device_files")] public bool AllowImageFromDeviceFile { get; set; }
        [JsonProperty("allow_pdf")] public bool AllowPdf { get; set; }
        [JsonProperty("options")] public IList<LvTaskQuestionOption> TaskQuestionOption { get; set; }
        [JsonProperty("reference_price")] public decimal ReferencePrice { get; set; }
        [JsonProperty("enable")] public bool IsEnable { get; set; }
    }
}
