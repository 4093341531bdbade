/*
 * A Xamarin.Forms page for ThankYouViewModel that MvvmCross presents wrapped in a navigation page.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Views;
using ReactiveUI;
using MvvmCross.Forms.Presenters.Attributes;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ThankYouPage: BaseContentPage<ThankYouViewModel>
    {
        public ThankYouPage()
        {
            // Loads the companion XAML, so controls declared there exist only after this call.
            InitializeComponent();
        }
    }
}
