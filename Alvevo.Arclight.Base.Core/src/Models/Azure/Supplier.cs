/*
 * Supplier record with routing, display and store credential fields. DetailedWcUser requires
 * Subdomain and Hostname to be non-empty for it to be valid.
 */
namespace Alvevo.Arclight.Base.Core.Models.Azure
{
    public class Supplier
    {
        public string Id { get; set; }
        public string Subdomain { get; set; }
        public string Hostname { get; set; }
        public string Name { get; set; }
        public bool IsProduction { get; set; }

        /// <summary>
        /// Nullable. DetailedWcUser treats null as enabled.
        /// </summary>
        public bool? IsDirectEnabled { get; set; }
        public string LogoUrl { get; set; }
        public string WcConsumerKey { get; set; }
        public string WcConsumerSecret { get; set; }
    }
}
