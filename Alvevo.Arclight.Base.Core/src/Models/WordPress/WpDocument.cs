/*
 * JSON model for a stored document: an id, its URL, three sized image URLs and a location, plus a
 * PDF suffix check and conversion of the URL to an absolute Uri.
 */
using System;

using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpDocument
    {
        private const string PdfFileFormat = ".pdf";
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("url_small")]
        public string ImageUrlSmall { get; set; }

        [JsonProperty("url_medium")]
        public string ImageUrlMedium { get; set; }

        [JsonProperty("url_large")]
        public string ImageUrlLarge { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// The suffix match is case-sensitive, so a URL ending in ".PDF" or in a query string is
        /// not treated as a PDF.
        /// </summary>
        public bool IsPdfFile { get { return !String.IsNullOrEmpty(Url) && Url.EndsWith(PdfFileFormat); } }

        /// <summary>
        /// Throws when Url is null or relative, since UriKind.Absolute rejects relative paths.
        /// </summary>
        public Uri GetUri() { return new Uri(Url, UriKind.Absolute); }
    }
}
