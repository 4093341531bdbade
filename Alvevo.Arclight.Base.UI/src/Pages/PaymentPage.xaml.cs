/*
 * A Xamarin.Forms page bound to PaymentViewModel, which MvvmCross presents wrapped in a navigation
 * page, with its XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : BaseSimpleContentPage<PaymentViewModel>
    {
        #region Constructors

        public PaymentPage()
        {
            // Builds the visual tree from the compiled XAML; elements named in markup are null
            // until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
