/*
 * Code-behind for an order page that picks its list footer and line-item templates from the view
 * model's order flags on first appearance. Its tap and button handlers only set view-model
 * properties to hide the menu, close the post-document popup or record the chosen document type.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        /// <summary>
        /// Set on the first appearance and never cleared, so the templates chosen then stay for the
        /// page's lifetime.
        /// </summary>
        private bool _hasViewAppeared;

        public OrderPageDirect()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // OnAppearing runs each time the page is shown again, so later appearances skip
                // the template setup.
                if (_hasViewAppeared)
                {
                    return;
                }

                _hasViewAppeared = true;

                bool isSalesReturnOrder = ViewModel.IsSalesReturnOrder;
                bool isSubmission = ViewModel.IsSubmissionMode || ViewModel.IsSubmissionOrder;
                bool isSubmissionInB2B = ViewModel.IsSubmissionOrderInB2B;
                bool isSubmissionPage = isSubmission || isSubmissionInB2B;

                // Sales return takes precedence: an order that is both a sales return and a
                // submission gets the sales-return footer.
                if (isSalesReturnOrder)
                {
                    cartItemsListView.FooterTemplate = salesReturnFooterTemplate;
                }
                else if (isSubmissionPage)
                {
                    cartItemsListView.FooterTemplate = submissionFooterTemplate;
                }
                else
                {
                    cartItemsListView.FooterTemplate = footerTemplate;
                }

                // Only IsSubmissionMode picks the line template, so a submission order outside
                // submission mode gets the submission footer but the normal line template.
                cartItemsListView.ItemTemplate = ViewModel.IsSubmissionMode ? Resources["directB2COrderLineItemTemplate"] as DataTemplate : Resources["normalOrderLineItemTemplate"] as DataTemplate;
            }
            catch (Exception ex)
            {
                // Because the flag is already set, a failed setup is logged and not retried on
                // later appearances.
                PrintingService.PrintDebugInfo(ex);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsMenuVisible = false;
        }

        private void ClosePostDocument(object sender, EventArgs e)
        {
            // Both flags are cleared so the popup and its option list close together.
            ViewModel.IsPopupVisible = false;
            ViewModel.IsPostDocumentOptionVisible = false;
        }

        private void UpdatePostDocumentSelection(object sender, EventArgs e)
        {
            // The sender is the option's row; its binding context is the option item.
            ViewModel.SelectedPostDocumentOption = ((sender as BindableObject)?.BindingContext as PostDocumentTypeSelectionItemViewModel)?.DocumentType;
        }
    }
}
