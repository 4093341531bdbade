using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Defaults to enabled when the value is absent.
    /// </summary>
    public class WpCloudCoupon
    {
        /// <summary>
        /// Turn on/off coupon applications
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
