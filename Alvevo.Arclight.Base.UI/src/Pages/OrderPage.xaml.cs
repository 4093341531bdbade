/*
 * Code-behind for an order screen bound to OrderViewModel: on first appearance it picks the cart
 * list footer by order type, and its event handlers write taps and selections into view-model
 * flags.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
namespace Alvevo.Arclight.Base.UI.Pages {
    [MvxContentPagePresentationAttribute (WrapInNavigationPage = true)]
    public partial class OrderPage : BaseContentPage<OrderViewModel> {
        /// <summary>
        /// Set on the first OnAppearing so the footer is assigned once; later appearances return
        /// early.
        /// </summary>
        private bool _hasViewAppeared;
        public OrderPage () {
            InitializeComponent ();
        }

        protected override void OnAppearing () {
            base.OnAppearing ();

            if (_hasViewAppeared) {
                return;
            }

            _hasViewAppeared = true;

            // A resource that is not a DataTemplate becomes null through the as cast.
            if (this.ViewModel.IsSalesReturnOrder) {
                this.cartItemsListView.FooterTemplate = this.Resources["salesReturnFooterTemplate"] as DataTemplate;
            }

            else {
                this.cartItemsListView.FooterTemplate = this.Resources["footerTemplate"] as DataTemplate;
            }

        }

        void TapGestureRecognizer_Tapped (object sender, EventArgs e) {
            ViewModel.IsMenuVisible = false;
        }

        void ClosePostDocument (object sender, EventArgs e) {
            ViewModel.IsPopupVisible = false;
            ViewModel.IsPostDocumentOptionVisible = false;
        }

        void UpdatePostDocumentSelection (object sender, EventArgs e) {
            // If the sender or its BindingContext is not the expected type, the selection is set
            // to null.
            ViewModel.SelectedPostDocumentOption = ((sender as BindableObject)?.BindingContext as PostDocumentTypeSelectionItemViewModel)?.DocumentType;
        }
    }
}
