/*
 * Builds, in code, the row view for each document item on the payment details page.
 * CreateDocumentItemTemplate hands the static factory CreateDocumentItemView to a DataTemplate, so
 * each row gets its own freshly built tree whose bindings resolve against that row's binding
 * context. The tree stacks five sections vertically: a document number header, overdue status,
 * outstanding indicators, payment details and a document section. Many sections and controls are
 * shown or hidden by boolean properties, and a control is only seen when every enclosing layout is
 * visible too.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PaymentDetailsPage : BaseContentPage<PaymentDetailsViewModel>
    {
        /// <summary>
        /// Passing the method group rather than a built view makes the template call the factory
        /// once per realized item, so no controls are shared between rows.
        /// </summary>
        private static DataTemplate CreateDocumentItemTemplate()
        {
            return new DataTemplate(CreateDocumentItemView);
        }

        /// <summary>
        /// Every binding here has no explicit source, so each path is resolved against the row's
        /// binding context; nameof only supplies the property name as a string and does not tie the
        /// binding to DocumentItemViewModel at compile time.
        /// </summary>
        private static View CreateDocumentItemView()
        {
            var documentHeader = new StackLayout();
            documentHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));

            var documentNumberLabel = new Label();
            documentNumberLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.DocumentNumber));
            documentHeader.Children.Add(documentNumberLabel);

            // The indicators inside only show while IsNewPayment is true on this layout and
            // IsOverdue is true on each indicator.
            var statusLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            statusLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));

            var overdueIndicator = new BoxView();
            overdueIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsOverdue));
            statusLayout.Children.Add(overdueIndicator);

            var overdueLabel = new Label();
            overdueLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsOverdue));
            statusLayout.Children.Add(overdueLabel);

            var outstandingLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            outstandingLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));

            // Each indicator follows its own property, so which one appears depends entirely on
            // how IsNotOutstanding and IsOutstanding are set on the item.
            var notOutstandingIndicator = new BoxView();
            notOutstandingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNotOutstanding));
            outstandingLayout.Children.Add(notOutstandingIndicator);

            var outstandingIndicator = new BoxView();
            outstandingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsOutstanding));
            outstandingLayout.Children.Add(outstandingIndicator);

            var paymentLayout = new StackLayout();
            paymentLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));

            var paymentMethodLabel = new Label();
            paymentMethodLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));
            // Dotted string paths like this one walk through a nested object and are not checked
            // by nameof, so renaming PaymentMethod or Name needs a manual update here.
            paymentMethodLabel.SetBinding(Label.TextProperty, "PaymentMethod.Name");
            paymentLayout.Children.Add(paymentMethodLabel);

            var valueDateLayout = new StackLayout();
            valueDateLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.HasValueDate));

            // This label is nested three deep, so it is visible only when IsNewPayment is true on
            // paymentLayout, HasValueDate is true on valueDateLayout and IsNewPayment is true on
            // the label itself.
            var valueDateLabel = new Label();
            valueDateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));
            valueDateLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.ValueDate));
            valueDateLayout.Children.Add(valueDateLabel);
            paymentLayout.Children.Add(valueDateLayout);

            var chequeNumberLabel = new Label();
            chequeNumberLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.HasChequeNumber));
            chequeNumberLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.ChequeNumber));
            paymentLayout.Children.Add(chequeNumberLabel);

            var paymentDateLabel = new Label();
            paymentDateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.HasPaymentDate));
            paymentDateLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.PaymentDate));
            paymentLayout.Children.Add(paymentDateLabel);

            var proofOfPaymentFileImage = new Image();
            proofOfPaymentFileImage.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.HasProofOfPaymentImageFile));
            // The file image binds to the Path of the ProofOfPaymentImageFile object, while the
            // URL image below binds straight to ProofOfPaymentImageUrl; each is toggled by its own
            // Has flag.
            proofOfPaymentFileImage.SetBinding(Image.SourceProperty, "ProofOfPaymentImageFile.Path");
            paymentLayout.Children.Add(proofOfPaymentFileImage);

            var proofOfPaymentUrlImage = new Image();
            proofOfPaymentUrlImage.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.HasProofOfPaymentImageUrl));
            proofOfPaymentUrlImage.SetBinding(Image.SourceProperty, nameof(DocumentItemViewModel.ProofOfPaymentImageUrl));

            // Only the URL image gets a tap recognizer, so tapping it runs the item's
            // ShowProofOfPaymentImageCommand; the file image has no tap handling.
            var showProofOfPaymentTap = new TapGestureRecognizer();
            showProofOfPaymentTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DocumentItemViewModel.ShowProofOfPaymentImageCommand));
            proofOfPaymentUrlImage.GestureRecognizers.Add(showProofOfPaymentTap);
            paymentLayout.Children.Add(proofOfPaymentUrlImage);

            var externalDocumentNumberLabel = new Label();
            externalDocumentNumberLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.ExternalDocumentNumber));
            paymentLayout.Children.Add(externalDocumentNumberLabel);

            // This section has no visibility binding of its own, so its children depend only on
            // their own flags.
            var documentLayout = new StackLayout();

            // Shows the ExternalDocumentNumber again, but only while IsOverdue is true.
            var overdueDocumentLabel = new Label();
            overdueDocumentLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsOverdue));
            overdueDocumentLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.ExternalDocumentNumber));
            documentLayout.Children.Add(overdueDocumentLabel);

            var documentStatusLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            documentStatusLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNewPayment));

            var documentNotOutstandingIndicator = new BoxView();
            documentNotOutstandingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsNotOutstanding));
            documentStatusLayout.Children.Add(documentNotOutstandingIndicator);

            var documentOutstandingIndicator = new BoxView();
            documentOutstandingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentItemViewModel.IsOutstanding));
            documentStatusLayout.Children.Add(documentOutstandingIndicator);
            documentLayout.Children.Add(documentStatusLayout);

            // The order of these Add calls sets the top-to-bottom order of the sections in the
            // row.
            var root = new StackLayout();
            root.Children.Add(documentHeader);
            root.Children.Add(statusLayout);
            root.Children.Add(outstandingLayout);
            root.Children.Add(paymentLayout);
            root.Children.Add(documentLayout);
            return root;
        }
    }
}
