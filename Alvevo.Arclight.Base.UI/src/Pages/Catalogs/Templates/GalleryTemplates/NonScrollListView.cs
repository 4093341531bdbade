using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Controls
{
    /// <summary>
    /// A list view placed inside another scrolling view (ProductInfoGalleryView's expander): it does not
    /// scroll by itself, so its scroll bar stays hidden and the outer view scrolls.
    /// </summary>
    public class NonScrollListView : ListView
    {
        public NonScrollListView()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Never;
        }
    }
}
