/*
 * Declares no members, so it carries nothing from a JSON body.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpEmptyPostContainer
    {
    }
}
