/*
 * A checkout add-on entry exchanged as JSON, holding a typed single value or URL, their list
 * forms, and a CustomFields dictionary. SelectedText and SelectedValue are not serialized as
 * properties of their own; they read and write entries of CustomFields, so they reach the JSON
 * only through that dictionary. FilePathsToUpload and PaymentProofImageToUpload are JSON-ignored
 * and are never serialized.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Utils;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpCheckoutAddOn
    {
        public const string TypeFile = "file";

        public const string TypeText = "text";

        public const string EPodNameKey = "ePOD";

        public const string EPodAttachmentsNameKey = "ePOD Attachment";

        public const string ReturnReason = "Return Reason";

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("values")]
        public IList<string> Values { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("urls")]
        public IList<string> Urls { get; set; }

        /// <summary>
        /// The JSON key here is PascalCase, unlike the snake_case keys around it.
        /// </summary>
        [JsonProperty("CustomFields")]
        public Dictionary<string, string> CustomFields { get; set; }


        [LocalAnnotation]
        [JsonIgnore]
        public IList<string> FilePathsToUpload { get; set; }
        
        [LocalAnnotation]
        [JsonIgnore]
        public string PaymentProofImageToUpload { get; set; }


        // --------------------------------------
        // Inventory

        [JsonIgnore]
        public string SelectedText
        {
            // The dictionary key is the property name taken through nameof, so renaming this
            // property changes the key and stops it from reading entries already stored under the
            // old name.
            get =>
                DictionaryParserUtil.GetString(
                    this.CustomFields, 
                    nameof(SelectedText));

            set =>
                DictionaryParserUtil.SetString(
                    this.CustomFields, 
                    nameof(SelectedText), 
                    value);
        }

        [JsonIgnore]
        public string SelectedValue
        {
            get =>
                DictionaryParserUtil.GetString(
                    this.CustomFields, 
                    nameof(SelectedValue));

            set =>
                DictionaryParserUtil.SetString(
                    this.CustomFields, 
                    nameof(SelectedValue), 
                    value);
        }
    }
}
