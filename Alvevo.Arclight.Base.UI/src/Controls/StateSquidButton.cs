using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Controls
{
    /// <summary>
    /// The home screen's catalog buttons (SupplierHomePageSegmentView): a plain button.
    /// </summary>
    public class StateSquidButton : Button
    {
    }
}
