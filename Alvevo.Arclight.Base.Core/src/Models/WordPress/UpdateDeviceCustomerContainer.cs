/*
 * Customer part of the device update body, pairing user metas with the email passed in, which is
 * serialized as action_owner. Unlike UserMetas, ActionOwner can still be changed after
 * construction.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class UpdateDeviceCustomerContainer
    {
        public UpdateDeviceCustomerContainer(UpdateDeviceUserMetas userMetas, string email)
        {
            UserMetas = userMetas;
            ActionOwner = email;
        }

        [JsonProperty("user_metas")]
        public UpdateDeviceUserMetas UserMetas { get; }

        [JsonProperty("action_owner")]
        public string ActionOwner { get; set; }
    }
}
