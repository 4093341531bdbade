/*
 * Builds the page by loading its compiled XAML layout, with ShareOfShelfViewModel given to the
 * base page as the view model type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Point = Xamarin.Forms.Point;
using Rectangle = Xamarin.Forms.Rectangle;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareOfShelfPage : BaseContentPage<ShareOfShelfViewModel>
    {
        public ShareOfShelfPage()
        {
            // XAML-declared controls and named fields stay null until this call returns.
            InitializeComponent();
        }
    }
}
