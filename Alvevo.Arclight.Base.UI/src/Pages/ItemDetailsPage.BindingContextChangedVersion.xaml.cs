/*
 * Code-behind for the item details page, which MvvmCross presents wrapped in a navigation page,
 * with its XAML compiled. When the binding context changes, it sets RequestReset to a handler that
 * does nothing, then lets the base page continue.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.CustomControls.EmbededBrowser;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        public ItemDetailsPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // This runs before the base call, so the base page's binding-context handling already
            // sees the empty RequestReset handler.
            this.RequestReset = (sender, args) =>
            {
            };

            base.OnBindingContextChanged();
        }
    }
}
