using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    /// <summary>
    /// Banner row above the home screen's top bar, shown while the view model has an announcement (SupplierHomePageSegmentView).
    /// </summary>
    public class AnnouncementBannerView : ContentView
    {
    }
}
