/*
 * Describes one supplier site and derives its addresses from Subdomain, Hostname and IsProduction.
 * Url is the root, and the API, cache and download addresses build on it, so a Hostname that
 * carries the /api/v1 path puts their suffixes after that path. FromAzureSupplier maps a cloud
 * record into this model.
 */
using Alvevo.Arclight.Base.Core.Models.Azure;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class Supplier
    {
        #region This url suffixes are to make internal processing compatible with cloud version 2
        private const string V1UrlSuffix = "/wp-json/wc/v1";
        private const string V2UrlSuffix = "/wp-json/wp/v2";
        private const string V3UrlSuffix = "/wc-api/v3";
        private const string ApiV1UrlSuffix = "/api/v1";
        private const string CachedApiV4UrlSuffix = "/wp-json/wc/v1/bo";
        #endregion

        private const string CachedApiUrlSuffix = "/wp-admin/bo-plugins/bo-api-cache";

        private const string ClickeeSubdomainPrefix = "clickee";

        private const string PortalSiteUrl = "https://portal.orderhub.example";

        /// <summary>
        /// Each of these appends its fixed suffix to Url, so they change whenever Hostname,
        /// Subdomain or IsProduction changes.
        /// </summary>
        public string WpRestApiV1Url { get => $"{Url}{V1UrlSuffix}"; }

        public string WpRestApiV2Url { get => $"{Url}{V2UrlSuffix}"; }

        public string WpRestApiV3Url { get => $"{Url}{V3UrlSuffix}"; }

        public string WpRestApiV4Url { get => $"{Url}{CachedApiV4UrlSuffix}"; }

        public string CachedApiUrl { get => $"{Url}{CachedApiUrlSuffix}"; }

        public string Hostname { get; set; }

        public string Name { get; set; }

        public string Subdomain { get; set; }

        /// <summary>
        /// An exact, case-sensitive match against four fixed subdomains; any other value, including
        /// null, gives false.
        /// </summary>
        public bool IsFfm => Subdomain == "ffm-sap" || Subdomain == "ffm-sap-sit" || Subdomain == "ffm-sap-uat" || Subdomain == "ffm-uat";

        public string LogoUrl { get; set; }

        /// <summary>
        /// Wordpress consumer key, meant for WP rest API V3.
        /// </summary>
        public string WpConsumerKey { get; set; }

        /// <summary>
        /// Wordpress consumer secret, meant for WP rest API V3.
        /// </summary>
        public string WpConsumerSecret { get; set; }

        /// <summary>
        /// Wordpress consumer key, meant for WP rest API V2.
        /// </summary>
        public string WpConsumerV2Key { get => "YOUR_WP_CONSUMER_V2_KEY"; }

        /// <summary>
        /// Wordpress consumer secret, meant for WP rest API V2.
        /// </summary>
        public string WpConsumerV2Secret { get => "YOUR_WP_CONSUMER_V2_SECRET"; }

        public bool IsProduction { get; set; }

        public bool IsClickee => Subdomain.StartsWith(ClickeeSubdomainPrefix) ? true : false;

        /// <summary>
        /// Checks whether Hostname itself ends with the /api/v1 path. Unlike Url, this needs a
        /// non-null Hostname, and IsClickee likewise needs a non-null Subdomain.
        /// </summary>
        public bool IsOnCloud2 => Hostname.EndsWith(ApiV1UrlSuffix) ? true : false;

        public string Url
        {
            get
            {
                // A null, empty or whitespace Hostname falls back to a host built from Subdomain
                // and a production or development domain chosen by IsProduction.
                if (string.IsNullOrWhiteSpace(Hostname))
                {
                    var domain = IsProduction ? "myorderhub" : "devorderhub";
                    return $"https://{Subdomain}.{domain}.example";
                }
                return $"https://{Hostname}";
            }
        }

        public string PortalSiteDomainUrl { get => $"{PortalSiteUrl}/{Subdomain}"; }

        /// <summary>
        /// Prefixes the key with the subdomain so keys from different suppliers stay apart:
        /// subdomain 'acme' with key 'token' gives 'acme_token'.
        /// </summary>
        public string GetKey(string key) => $"{Subdomain}_{key}";

        /// <summary>
        /// Returns null for null input; otherwise it copies identity, flags, logo and the consumer
        /// key and secret.
        /// </summary>
        public static Supplier FromAzureSupplier(Azure.Supplier azSupplier)
        {
            if (azSupplier == null)
                return null;

            return new Supplier
            {
                Subdomain = azSupplier.Subdomain,
                Hostname = azSupplier.Hostname,
                Name = azSupplier.Name,
                IsProduction = azSupplier.IsProduction,
                LogoUrl = azSupplier.LogoUrl,
                WpConsumerKey = azSupplier.WcConsumerKey,
                WpConsumerSecret = azSupplier.WcConsumerSecret
            };
        }

        public override string ToString()
        {
            return $"{Name} ({Subdomain})";
        }

        public string GetDownloadAppUrl()
        {
            // Removes every occurrence of the /api/v1 path from Url, ignoring case, then appends
            // the fixed download path, so both host forms give the same shape.
            return $@"{Url.Replace(ApiV1UrlSuffix, String.Empty, StringComparison.OrdinalIgnoreCase)}/refferal";
        }
    }
}
