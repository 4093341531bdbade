/*
 * Lets the user write a note and returns its text as the close result. Initialize pre-fills
 * NoteContent from the first "send_notes" task history entry for the session supplier, the current
 * user, the target user, the visit flag and the visit's date. SaveCommand closes the screen
 * passing NoteContent. CanSave combines IsBusy with whether the content is non-blank, and both
 * setters re-raise it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NoteTaskViewModel : BaseViewModel<NoteTaskParameter, string>
    {
        private readonly ITaskRepository _taskRepository;

        public NoteTaskViewModel(ITaskRepository taskRepository)
        {
            _taskRepository = taskRepository;
        }

        /// <summary>
        /// Falls back to the localized notes title when the parameter or its title is null.
        /// </summary>
        public override string Title => InitialParameter?.Title ?? AppResource.Notes;

        /// <summary>
        /// Saving is allowed only while not busy and when the note has content.
        /// </summary>
        public bool CanSave => !IsBusy && HasNoteContent;

        private string _noteContent;
        public string NoteContent
        {
            get => _noteContent;
            set
            {
                if (string.Equals(_noteContent, value, StringComparison.Ordinal)) return;
                _noteContent = value;
                RaisePropertyChanged(() => HasNoteContent);
                RaisePropertyChanged(() => CanSave);
                RaisePropertyChanged(() => NoteContent);
            }
        }

        /// <summary>
        /// A note of only whitespace counts as empty.
        /// </summary>
        public bool HasNoteContent => !string.IsNullOrWhiteSpace(NoteContent);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(() => CanSave);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// The command does not check CanSave itself.
        /// </summary>
        public ICommand SaveCommand => new Command(async () =>
        {
            await SaveAsync();
        });

        public override Task Initialize()
        {
            RunInBackground(() =>
            {
                // Inject a local note (visit notes) if available
                var notes = _taskRepository.GetTaskHistory(Session.Supplier,
                    Session.CurrentUser.Id,
                    InitialParameter.UserId,
                    InitialParameter.IsUserToVisit,
                    InitialParameter.VisitDate.Date,
                    taskType: "send_notes");

                // With a null history nothing is pre-filled; an empty list, a null TaskData or
                // empty notes also leave NoteContent unchanged.
                if (notes == null) return;

                var localNote = notes.FirstOrDefault()?.TaskData?.Notes;

                if (!string.IsNullOrEmpty(localNote))
                {
                    NoteContent = localNote;
                }
            });
            return Task.CompletedTask;
        }

        private async Task SaveAsync()
        {
            // NoteContent is passed as it stands and can be null or blank.
            await Navigation.Close(this, NoteContent);
        }
    }
}
