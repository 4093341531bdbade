/*
 * Holds general syncer settings: cache and branch inventory flags, locale, currency and branch
 * strings, an untyped accounting system block, and a string-to-string currency map.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal {
    public class WpSpSyncerGeneral
    {

        [JsonProperty("ToClearCacheOnInitialization")]
        public bool ToClearCacheOnInitialization { get; set; }

        [JsonProperty("ToEnableBranchInventory")]
        public bool ToEnableBranchInventory { get; set; }

        /// <summary>
        /// Both accounting fields are object, so they get whatever token Newtonsoft produces, and a
        /// reader has to check its runtime type before using it.
        /// </summary>
        [JsonProperty("accounting_system")]
        public Object AccountingSystem { get; set; }

        [JsonProperty("accounting_system_settings")]
        public Object AccountingSystemSettings { get; set; }

        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("Currency")]
        public string Currency { get; set; }

        [JsonProperty("Customization")]
        public string Customization { get; set; }

        [JsonProperty("LocationCode")]
        public string LocationCode { get; set; }

        [JsonProperty("DefaultBranchName")]
        public string DefaultBranchName { get; set; }

        /// <summary>
        /// If the key is absent from the payload, this stays null rather than empty, so check it
        /// before looking up a currency.
        /// </summary>
        [JsonProperty("AsToBoCurrencyMappings")]
        public IDictionary<string, string> AsToBoCurrencyMappings { get; set; }
    }

}
