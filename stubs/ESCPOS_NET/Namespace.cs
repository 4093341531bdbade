// Stand-in for the ESCPOS_NET root namespace (ESCPOS_NET, not served here): the printers of the real library
// are not called by the app, which prints over its own BLE service; this only keeps `using ESCPOS_NET;` valid.
namespace ESCPOS_NET
{
    internal static class NamespaceAnchor
    {
    }
}
