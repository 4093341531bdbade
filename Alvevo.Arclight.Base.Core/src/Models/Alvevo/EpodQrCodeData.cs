/*
 * Creation and scan timestamps plus the user's id and full name, mapped to JSON under the
 * attribute names given.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class EpodQrCodeData
    {
        [JsonProperty("time")]
        public DateTime CreationDateTime { get; set; }

        [JsonProperty("user_full_name ")]
        public string UserFullName { get; set; }

        [JsonProperty("user_id ")]
        public int UserId { get; set; }
        
        [JsonProperty("time_of_scanning")]
        public DateTime DateTimeOfScanningEpodQrCode { get; set; }
    }
}
