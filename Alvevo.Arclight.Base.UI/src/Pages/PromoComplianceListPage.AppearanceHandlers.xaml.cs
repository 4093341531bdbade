/*
 * Xamarin.Forms page for the promo compliance list, compiled from XAML, that keeps the
 * ViewIsAppearing flag true while the page is on screen.
 */
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using ReactiveUI;
using Syncfusion.ListView.XForms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoComplianceListPage : BaseContentPage<PromoComplianceListViewModel>
    {
        public PromoComplianceListPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Set before the base call so that code run by base.OnAppearing already sees the flag
            // as true.
            ViewIsAppearing = true;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleared only after base.OnDisappearing, so that call still sees the flag as true.
            ViewIsAppearing = false;
        }
    }
}
