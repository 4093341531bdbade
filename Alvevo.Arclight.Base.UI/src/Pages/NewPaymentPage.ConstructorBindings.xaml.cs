/*
 * Builds the new-payment form in the page constructor and ties each control to a property or
 * command of NewPaymentViewModel by name. Each control is created and bound first, then all of
 * them are placed in one scrolling layout. Binding paths resolve against the page's BindingContext
 * whenever it is set, so the bindings can be made before a view model is present. Three sections
 * appear or hide based on flags on the view model.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPaymentPage : BaseContentPage<NewPaymentViewModel>
    {
        /// <summary>
        /// Order matters only in that every control must exist before the final Content assignment
        /// places it in the layout tree.
        /// </summary>
        public NewPaymentPage()
        {
            SetBinding(TitleProperty, nameof(NewPaymentViewModel.Title));

            var amountLabel = new Label { Text = "Amount" };
            // The numeric keyboard only changes the on-screen keyboard; it does not stop other
            // text from reaching the binding.
            var amountEntry = new Entry { Keyboard = Keyboard.Numeric };
            // TwoWay pushes what the user types back into Amount, converting the Entry's string
            // text to the property's type; the binding on the next line greys the field out when
            // CanModifyAmount is false.
            amountEntry.SetBinding(Entry.TextProperty, nameof(NewPaymentViewModel.Amount), BindingMode.TwoWay);
            amountEntry.SetBinding(VisualElement.IsEnabledProperty, nameof(NewPaymentViewModel.CanModifyAmount));

            var chequeNumberLabel = new Label();
            chequeNumberLabel.SetBinding(Label.TextProperty, nameof(NewPaymentViewModel.ChequeNumberLabel));
            var chequeNumberEntry = new Entry();
            chequeNumberEntry.SetBinding(Entry.TextProperty, nameof(NewPaymentViewModel.ChequeNumber), BindingMode.TwoWay);
            var chequeNumberSection = new StackLayout
            {
                Children = { chequeNumberLabel, chequeNumberEntry }
            };
            // The label and entry share one StackLayout, so a single visibility binding hides both
            // together when no cheque number is needed.
            chequeNumberSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NewPaymentViewModel.IsChequeNumberRequired));

            var paymentDateLabel = new Label();
            paymentDateLabel.SetBinding(Label.TextProperty, nameof(NewPaymentViewModel.PaymentDateLabel));
            var paymentDatePicker = new DatePicker();
            paymentDatePicker.SetBinding(DatePicker.DateProperty, nameof(NewPaymentViewModel.PaymentDate), BindingMode.TwoWay);
            var paymentDateSection = new StackLayout
            {
                Children = { paymentDateLabel, paymentDatePicker }
            };
            paymentDateSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NewPaymentViewModel.IsPaymentDateRequired));

            var proofOfPaymentLabel = new Label();
            proofOfPaymentLabel.SetBinding(Label.TextProperty, nameof(NewPaymentViewModel.ProofOfPaymentText));
            var proofOfPaymentImage = new Image { HeightRequest = 200, Aspect = Aspect.AspectFit };
            // A dotted path reads Path from the ProofOfPaymentImageFile object; while that object
            // is null the path cannot resolve and the image stays empty.
            proofOfPaymentImage.SetBinding(Image.SourceProperty, "ProofOfPaymentImageFile.Path");
            var takePhotoButton = new Button { Text = "Take Photo" };
            // A command-bound Button follows the command's CanExecute for its enabled state, so
            // each photo button can be switched off by the view model.
            takePhotoButton.SetBinding(Button.CommandProperty, nameof(NewPaymentViewModel.TakePhotoCommand));
            var pickPhotoButton = new Button { Text = "Choose Photo" };
            pickPhotoButton.SetBinding(Button.CommandProperty, nameof(NewPaymentViewModel.PickPhotoCommand));
            var proofOfPaymentSection = new StackLayout
            {
                Children =
                {
                    proofOfPaymentLabel,
                    proofOfPaymentImage,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { takePhotoButton, pickPhotoButton }
                    }
                }
            };
            proofOfPaymentSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NewPaymentViewModel.IsProofOfPaymentRequired));

            var backButton = new Button { Text = "Back" };
            backButton.SetBinding(Button.CommandProperty, nameof(NewPaymentViewModel.GoBackCommand));
            var confirmButton = new Button();
            confirmButton.SetBinding(Button.CommandProperty, nameof(NewPaymentViewModel.ConfirmCommand));
            // The confirm caption comes from the view model, so the same button can show different
            // text as the form's state changes.
            confirmButton.SetBinding(Button.TextProperty, nameof(NewPaymentViewModel.ConfirmButtonText));

            // The ScrollView lets the form scroll when the visible sections are taller than the
            // screen, for instance with the 200-unit photo shown.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 16,
                    Children =
                    {
                        amountLabel,
                        amountEntry,
                        chequeNumberSection,
                        paymentDateSection,
                        proofOfPaymentSection,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { backButton, confirmButton }
                        }
                    }
                }
            };
        }
    }
}
