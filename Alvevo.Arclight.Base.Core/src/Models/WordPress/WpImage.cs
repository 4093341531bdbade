/*
 * JSON model for an image with a full-size URL, a hash and three sized URLs. Each thumbnail getter
 * returns its sized URL, or the full Url when that sized URL is null or empty.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpImage
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("src")]
        public string Url { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Virtual, so a subclass override also changes what GetSmallThumbnailImageUrl returns.
        /// </summary>
        [JsonProperty("src_small")]
        public virtual string SmallImageUrl { get; set; }

        [JsonProperty("src_medium")]
        public string MediumImageUrl { get; set; }

        [JsonProperty("src_large")]
        public string LargeImageUrl { get; set; }

        public string GetSmallThumbnailImageUrl()
        {
            // There is no fallback beyond Url, so when Url is also null the result is null.
            if (string.IsNullOrEmpty(SmallImageUrl))
            {
                return Url;
            }

            return SmallImageUrl;
        }

        public string GetMediumThumbnailImageUrl()
        {
            if (string.IsNullOrEmpty(MediumImageUrl))
            {
                return Url;
            }

            return MediumImageUrl;
        }

        public string GetLargeThumbnailImageUrl()
        {
            if (string.IsNullOrEmpty(LargeImageUrl))
            {
                return Url;
            }

            return LargeImageUrl;
        }
    }
}
