/*
 * Document id, date and number, read from the JSON keys id, document_date and document_number.
 */
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DocumentModel
    {
        #region Properties
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("document_date")]
        public DateTime DocumentDate { get; set; }

        [JsonProperty("document_number")]
        public string DocumentNumber { get; set; }
        #endregion
    }
}
