/*
 * Numbering settings for one document type read from JSON, with the documents listed under it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DocumentNumberModel
    {
        #region Properties
        [JsonProperty("document_type")]
        public string DocumentType { get; set; }
        [JsonProperty("format")]
        public string Format { get; set; }
        [JsonProperty("interval")]
        public string Interval { get; set; }
        [JsonProperty("temporary_document_number")]
        public bool TemporaryDocumentNumber { get; set; }
        /// <summary>
        /// Stays null when the JSON has no documents key, because nothing here initialises it.
        /// </summary>
        [JsonProperty("documents")]
        public IList<DocumentModel> DocumentList { get; set; }
        #endregion
    }
}
