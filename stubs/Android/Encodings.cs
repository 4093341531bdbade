// Stand-in for the legacy code pages Mono.Android carries (its I18N assemblies: GBK, Big5, Windows code
// pages, ...): .NET keeps them in a provider that has to be registered, so it is registered as soon as
// this assembly loads, before the app asks for one (the printer text is encoded as GBK).
using System.Runtime.CompilerServices;
using System.Text;

namespace Android.StandIn
{
    internal static class Encodings
    {
        [ModuleInitializer]
        internal static void Register() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
}
