using System;

using System.Threading.Tasks;

using Alvevo.Arclight.Base.Core.ViewModels;

using MvvmCross.Forms.Presenters.Attributes;

using Syncfusion.ListView.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
        private bool _hasViewAppeared;

        public CartPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_hasViewAppeared)
                return;

            // Set before the delay, so an OnAppearing that fires during the await returns early
            // instead of choosing the footer a second time.
            _hasViewAppeared = true;

            //When we close the Notification Popup the cartItemsListViewWithReload will be load. On load of the listview the SwipeEnded event of the ListView is triggered.
            //this cause Null Reference Exception & UWP Specific bugs Header item shows in the grid with less height on click after removal of Item from swipe.
            await Task.Delay(500);

            // Sales return wins when both modes are set; otherwise submission, else the normal
            // footer. Only the list that matches EnableCartReload gets a footer.
            if (ViewModel.EnableCartReload)
                cartItemsListViewWithReload.FooterTemplate = ViewModel.IsSalesReturnMode ? Resources["salesReturnFooter"] as DataTemplate : ViewModel.IsSubmissionMode ? Resources["submissionFooter"] as DataTemplate : Resources["footerTemplate"] as DataTemplate;
            else
                cartItemsListView.FooterTemplate = ViewModel.IsSalesReturnMode ? Resources["salesReturnFooter"] as DataTemplate : ViewModel.IsSubmissionMode ? Resources["submissionFooter"] as DataTemplate : Resources["footerTemplate"] as DataTemplate;
        }
    }
}
