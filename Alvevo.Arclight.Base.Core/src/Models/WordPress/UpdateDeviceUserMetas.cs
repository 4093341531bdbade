/*
 * Innermost device update part: a read-only device id, set in the constructor and serialized under
 * DeviceId.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class UpdateDeviceUserMetas
    {
        public UpdateDeviceUserMetas(string deviceId)
        {
            DeviceId = deviceId;
        }

        [JsonProperty("DeviceId")]
        public string DeviceId { get; }
    }
}
