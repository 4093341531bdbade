/*
 * Holds one order note as bindable properties: id, creation time, text, whether it is a customer
 * note, and an attachment path or name. Every setter skips equal values and raises change
 * notifications. Three read-only flags classify the attachment by its file extension so a view can
 * choose how to present it. The NoteAttachment setter raises those flags together with its own
 * value.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class OrderNoteItemViewModel : BaseItemViewModel
    {
        private long _id;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        private System.DateTime _createdAt;

        public System.DateTime CreatedAt
        {
            get => _createdAt;
            set
            {
                if (System.DateTime.Equals(_createdAt, value))
                    return;

                _createdAt = value;
                RaisePropertyChanged(() => CreatedAt);
            }
        }

        private string _note;

        public string Note
        {
            get => _note;
            set
            {
                if (string.Equals(_note, value))
                    return;

                _note = value;
                RaisePropertyChanged(() => Note);
            }
        }

        private bool _isCustomerNote;

        public bool IsCustomerNote
        {
            get => _isCustomerNote;
            set
            {
                if (_isCustomerNote == value)
                    return;

                _isCustomerNote = value;
                RaisePropertyChanged(() => IsCustomerNote);
            }
        }

        private string _noteAttachment;

        public string NoteAttachment
        {
            get => _noteAttachment;
            set
            {
                if (string.Equals(_noteAttachment, value))
                    return;

                _noteAttachment = value;
                // The three attachment flags are derived from NoteAttachment, so they are
                // raised together with the value they depend on.
                RaisePropertyChanged(() => IsImage);
                RaisePropertyChanged(() => IsPdf);
                RaisePropertyChanged(() => IsUnsupported);
                RaisePropertyChanged(() => NoteAttachment);
            }
        }

        /// <summary>
        /// Matching uses String.EndsWith, which is case-sensitive, so "scan.JPG" is not treated as
        /// an image and lands in IsUnsupported instead.
        /// </summary>
        public bool IsImage =>
            NoteAttachment?.EndsWith(".png") == true ||
            NoteAttachment?.EndsWith(".jpg") == true ||
            NoteAttachment?.EndsWith(".jpeg") == true;

        public bool IsPdf => NoteAttachment?.EndsWith(".pdf") == true;

        /// <summary>
        /// A null attachment is neither supported nor unsupported, so all three flags are false.
        /// Any non-null name without one of the four lowercase suffixes is unsupported; for
        /// example, "notes.txt" gives IsImage false, IsPdf false and IsUnsupported true.
        /// </summary>
        public bool IsUnsupported =>
            NoteAttachment != null &&
            NoteAttachment.EndsWith(".pdf") == false &&
            NoteAttachment.EndsWith(".png") == false &&
            NoteAttachment.EndsWith(".jpg") == false &&
            NoteAttachment.EndsWith(".jpeg") == false;
    }
}
