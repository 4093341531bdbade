/*
 * Builds Json.NET property contracts the way the default resolver does, but never marks any as
 * ignored.
 */
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace Alvevo.SharedLibrary.JsonConverters
{
    public class JsonIgnoreAttributeIgnorerContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Clears the flag that JsonIgnore sets, so such properties are serialized and
            // deserialized.
            property.Ignored = false;
            return property;
        }
    }
}
