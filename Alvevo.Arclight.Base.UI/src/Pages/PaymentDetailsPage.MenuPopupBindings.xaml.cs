/*
 * Builds the payment details page, whose controls show and drive a PaymentDetailsViewModel: the
 * title, a menu with print and PDF actions, a popup, two item lists with counts, price rows,
 * document detail rows, the remark, busy state and approve and reject buttons. The constructor
 * loads the XAML first, then chains typed Bind calls that link view-model expressions to control
 * properties. It ends with string-path bindings for the approve and reject buttons. MvvmCross
 * presents the page wrapped in a NavigationPage.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class PaymentDetailsPage : BaseContentPage<PaymentDetailsViewModel>
    {
        public PaymentDetailsPage()
        {
            // Must run before any binding, because it creates the named controls from XAML; the
            // Bind calls below would otherwise reach null fields.
            InitializeComponent();
            // Each call links the view-model expression on the left to the control property on the
            // right, and the calls chain into one statement. Title feeds both the page Title and
            // TitleLabel. UserHaveCapabilityViewPrice shows or hides the grand-total layout and
            // the subtotal, tax and grand-total rows together. IsMenuVisible and IsPopupVisible
            // are TwoWay, so a change to the control's IsVisible is written back to the view
            // model.
            this.Bind(e => e?.Title, () => this.Title)
                .Bind(e => e?.HasMenu, () => this.MenuIcon.IsVisible)
                .Bind(e => e.IsMenuVisible, () => this.MenuButtonPopup.IsVisible, BindingMode.TwoWay)
                .Bind(e => e.IsPopupVisible, () => this.Popup.IsVisible, BindingMode.TwoWay)
                .Bind(e => e?.ShowMenuCommand, () => this.MenuButton.Command)
                .Bind(e => e?.Title, () => this.TitleLabel.Text)
                .Bind(e => e?.SelectedUser, () => this.SelectedUserView.SelectedItem)
                .Bind(e => e?.ShowPopupCommand, () => this.ShowPopup.Command)
                .Bind(e => e?.CanPrint, () => this.MenuPrintButton.IsVisible)
                .Bind(e => e?.PrintCommand, () => this.MenuPrintButton.Command)
                .Bind(e => e?.CanDisplayPdf, () => this.MenuPdfButton.IsVisible)
                .Bind(e => e?.PdfCommand, () => this.MenuPdfButton.Command)
                .Bind(e => e.PayingForDocumentItemsCountText, () => this.PayingForDocumentItemsCountLabel.Text)
                .Bind(e => e.PayingForDocumentItems, () => this.PayingForDocumentItemsListView.ItemsSource)
                .Bind(e => e.PayingWithDocumentItemsCountText, () => this.PayingWithDocumentItemsCountLabel.Text)
                .Bind(e => e.PayingWithDocumentItems, () => this.PayingWithDocumentItemsListView.ItemsSource)
                .Bind(e => e?.UserHaveCapabilityViewPrice, () => this.PayingWithGrandTotalStackLayout.IsVisible)
                .Bind(e => e?.HasPlatformFee, () => this.PayingForPlatformFeeRow.IsVisible)
                .Bind(e => e?.UserHaveCapabilityViewPrice, () => this.PayingForSubTotalRow.IsVisible)
                .Bind(e => e?.UserHaveCapabilityViewPrice, () => this.PayingForTaxRow.IsVisible)
                .Bind(e => e?.UserHaveCapabilityViewPrice, () => this.PayingForGrandTotalRow.IsVisible)
                .Bind(e => e?.ShouldShowStatus, () => this.StatusRow.IsVisible)
                .Bind(e => e?.Status, () => this.StatusLabel.Text)
                .Bind(e => e?.ShouldShowExternalDocumentNumber, () => this.ExternalDocumentNumberRow.IsVisible)
                .Bind(e => e?.ExternalDocumentNumber, () => this.ExternalDocumentNumberLabel.Text)
                .Bind(e => e?.ShouldShowDocumentNumber, () => this.DocumentNumberRow.IsVisible)
                .Bind(e => e?.DocumentNumber, () => this.DocumentNumberLabel.Text)
                .Bind(e => e?.ShouldShowTemporaryReceiptNumber, () => this.TemporaryReceiptNumberRow.IsVisible)
                .Bind(e => e?.TemporaryReceiptNumber, () => this.TemporaryReceiptNumberLabel.Text)
                .Bind(e => e?.ShouldShowCreatedAt, () => this.CreatedAtRow.IsVisible)
                .Bind(e => e?.CreatedAt, () => this.CreatedAtLabel.Text)
                .Bind(e => e?.ShouldShowUpdatedAt, () => this.UpdatedAtRow.IsVisible)
                .Bind(e => e?.UpdatedAt, () => this.UpdatedAtLabel.Text)
                .Bind(e => e.Remark, () => this.RemarkLabel.Text)
                .Bind(e => e.IsBusy, () => this.IsBusy);

            // These paths are plain strings resolved against the button's BindingContext at
            // runtime, so renaming RejectCommand or ApproveCommand on the view model still
            // compiles and leaves the button without a command.
            Binding RejectButtonCommand = new Binding("RejectCommand");
            this.RejectButton.SetBinding(ExFormsButton.CommandProperty, RejectButtonCommand);

            Binding ApproveButtonCommand = new Binding("ApproveCommand");
            this.ApproveButton.SetBinding(ExFormsButton.CommandProperty, ApproveButtonCommand);

            // Rejecting is offered by hiding the button when CanReject is false, not by disabling
            // it.
            Binding RejectCanExecuteBinding = new Binding("CanReject");
            this.RejectButton.SetBinding(ExFormsButton.IsVisibleProperty, RejectCanExecuteBinding);

            // Approve follows the same rule through CanApprove.
            Binding ApproveCanExecuteBinding = new Binding("CanApprove");
            this.ApproveButton.SetBinding(ExFormsButton.IsVisibleProperty, ApproveCanExecuteBinding);

        }
    }
}
