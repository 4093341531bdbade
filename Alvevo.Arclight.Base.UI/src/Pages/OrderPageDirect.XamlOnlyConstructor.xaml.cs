/*
 * A content page for OrderViewModelDirect, built from compiled XAML and shown inside a navigation
 * page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        public OrderPageDirect()
        {
            // Builds the XAML-declared controls; any named elements are null until this call
            // completes.
            InitializeComponent();
        }
    }
}
