using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    /// <summary>
    /// Footer row at the bottom of the home screen (SupplierHomePageSegmentView).
    /// </summary>
    public class PoweredByFooterView : ContentView
    {
    }
}
