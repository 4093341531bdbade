/*
 * Extends WpError with a list of further WpError entries read from the key errors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpErrorContainer : WpError
    {
        [JsonProperty("errors")]
        public IList<WpError> Errors { get; set; }
    }
}
