/*
 * Displays the order notes supplied in the navigation parameter as a bindable list and opens a
 * selected note's attachment according to its type. Initialize copies the parameter's notes into
 * the observable OrderNotes collection and builds the subtitle from the title and the note count.
 * OrderNotes holds no data until Initialize has run. The attachment command opens a PDF viewer, an
 * image page or the system browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class OrderNotesViewModel : BaseViewModel<OrderNotesParameter>
    {
        #region Fields

        readonly IBrowser _browser;
        readonly IPdfExecutor _pdfExecutor;
        /// <summary>
        /// Holds "Notes" until Initialize replaces it with the counted form.
        /// </summary>
        string subTitle = "Notes";

        #endregion

        #region Constructors

        public OrderNotesViewModel(
            IBrowser browser,
            IPdfExecutor pdfExecutor)
        {
            _browser = browser;
            _pdfExecutor = pdfExecutor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the view model page title.
        /// </summary>
        public override string Title => "Notes";

        /// <summary>
        /// Gets the view model page sub title.
        /// </summary>
        public string SubTitle
        {
            get => subTitle;
            set
            {
                // Ordinal comparison means only an actual text change raises a notification.
                if (string.Equals(subTitle, value, StringComparison.Ordinal))
                    return;

                subTitle = value;
                RaisePropertyChanged(() => SubTitle);
            }
        }

        /// <summary>
        /// Gets the list of retrieved order notes.
        /// </summary>
        public IList<OrderNoteItemViewModel> RetrievedOrderNotes => InitialParameter.OrderNotes;

        /// <summary>
        /// Starts empty so that views bound before Initialize see an empty list rather than null.
        /// </summary>
        ObservableCollection<OrderNoteItemViewModel> orderNotes = new ObservableCollection<OrderNoteItemViewModel>();
        public ObservableCollection<OrderNoteItemViewModel> OrderNotes
        {
            get => orderNotes;
            set
            {
                // Skips the notification when the same collection instance is assigned again.
                if (Equals(OrderNotes, value))
                    return;

                orderNotes = value;
                RaisePropertyChanged(() => OrderNotes);
            }
        }

        #endregion

        /// <summary>
        /// Each read builds a new Command, and the handler is not awaited, so the command returns
        /// before the attachment opens.
        /// </summary>
        public ICommand ViewAttachmentCommand => new Command<OrderNoteItemViewModel>(o => ViewAttachmentAsync(o));

        #region Methods

        /// <summary>
        /// Initialize the viewmodel.
        /// </summary>
        public override Task Initialize()
        {
            // Copies the parameter's list, so changes to this collection leave the parameter
            // untouched.
            OrderNotes = new ObservableCollection<OrderNoteItemViewModel>(RetrievedOrderNotes);
            // With three notes, the subtitle becomes "Notes (3)".
            SubTitle = $"{Title} ({OrderNotes.Count})";
            return Task.CompletedTask;
        }

        async void ViewAttachmentAsync(OrderNoteItemViewModel item)
        {
            // Notes without an attachment do nothing.
            if (string.IsNullOrEmpty(item.NoteAttachment))
                return;

            await EnsureSingleNavigationAsync(async () =>
            {
                // PDF is checked first, so a note flagged as both PDF and image opens in the PDF
                // viewer.
                if (item.IsPdf)
                {
                    await _pdfExecutor.ViewAsync(AppResource.PreviewPDF, item.NoteAttachment, null!, null!);
                    return;
                }

                if (item.IsImage)
                {
                    await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(new ViewImageAttachmentParameter { ImageUrlAttachment = item.NoteAttachment });
                    return;
                }

                // Any attachment that is neither a PDF nor an image is opened in the browser.
                await _browser.OpenAsync(item.NoteAttachment);
            });
        }

        #endregion
    }
}
