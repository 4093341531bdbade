/*
 * Outermost body of a device update request. It is built once with its customer part, which is
 * serialized under customer and cannot be replaced.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class UpdateDeviceContainer
    {
        public UpdateDeviceContainer(UpdateDeviceCustomerContainer customer)
        {
            Customer = customer;
        }

        [JsonProperty("customer")]
        public UpdateDeviceCustomerContainer Customer { get; }
    }
}
