/*
 * Lists a user's statement attachments and opens the chosen one as a PDF. Initialize builds one
 * item for each attachment with a non-empty URL, taken from the parameter's user. Choosing an item
 * marks it in the list and enables the view command. Viewing passes the PDF executor the item's
 * URL and two callbacks. Each callback reloads the user, from the database cache or the files
 * cache, and returns the URL of the attachment whose period label matches the selection.
 * SelectedItem must be set before viewing, since ViewStatement and both callbacks dereference it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.Models;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class MonthlyStatementViewModel : BaseViewModel<MonthlyStatementParameter>
    {
        readonly IPdfExecutor _pdfExecutor;
        readonly IUserRepository _userRepository;
        MonthlyStatementItemViewModel? _selectedItem;
        ObservableCollection<MonthlyStatementItemViewModel> _monthlyStatements = new ObservableCollection<MonthlyStatementItemViewModel>();

        public MonthlyStatementViewModel(
            IPdfExecutor pdfExecutor,
            IUserRepository userRepository)
        {
            _pdfExecutor = pdfExecutor;
            _userRepository = userRepository;
        }

        public override string Title => AppResource.MonthlyStatement;

        public ObservableCollection<MonthlyStatementItemViewModel> MonthlyStatements
        {
            get => _monthlyStatements; 
            set
            {
                // Assigning the same collection instance raises no notification.
                if (Equals(MonthlyStatements, value))
                    return;

                _monthlyStatements = value;
                RaisePropertyChanged(() => MonthlyStatements);
            }
        }

        public MonthlyStatementItemViewModel? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;
                // The command getter builds a new Command on every read. Raising its change
                // notification makes bindings fetch one whose canExecute sees the new selection.
                RaisePropertyChanged(() => CanViewStatement);
                RaisePropertyChanged(() => ViewStatementCommand);
                RaisePropertyChanged(() => SelectedItem);

                // Runs after the notifications so each item's IsSelected flag matches the new
                // selection.
                SelectCurrentlySelectedItem();
            }
        }

        public bool CanViewStatement => SelectedItem != null;

        public ICommand ViewStatementCommand
        {
            get
            {
                return
                    new Command
                    (
                        execute: () =>
                        {
                            ViewStatement();
                        },
                        canExecute: () =>
                        {
                            return CanViewStatement;
                        }
                     );
            }
        }

        public override Task Initialize()
        {
            RunInBackground(() =>
            {
                // If the user has no attachments the chain yields null, and the initial empty
                // collection stays. Attachments with an empty URL are dropped.
                var monthlyStatements =
                    InitialParameter.
                        User.
                        Attachments?.
                        Where(a => !a.Url.IsNullOrEmpty()).
                        Select(a => ToItemViewModel(a)).
                        ToObservableCollection();

                if (monthlyStatements != null)
                    MonthlyStatements = monthlyStatements;

                // Shows the empty state when no item survives the URL filter, even if the user has
                // attachments.
                CurrentState = MonthlyStatements.Any() ? State.None : State.Empty;
            }, false, false);    

            return base.Initialize();
        }

        MonthlyStatementItemViewModel ToItemViewModel(WpAttachment attachment)
        {
            return new MonthlyStatementItemViewModel
            {
                MonthlyStatementPeriod = ToMonthlyStatementPeriod(attachment),
                Url = attachment.Url,
            };
        }

        string ToMonthlyStatementPeriod(WpAttachment attachment)
        {
            // The live statement is the one attachment whose label does not come from its date.
            if (attachment.Key == "LiveStatementOfAccount")
                return "Live";

            // Every attachment other than the live one is labelled with the month before its own
            // date. One dated 1 March reads "February" plus the year in the current culture's
            // month name.
            return attachment.Date.AddMonths(-1).ToString("MMMM yyyy");
        }

        void SelectCurrentlySelectedItem()
        {
            // Compares by reference. Setting SelectedItem to null clears every flag.
            MonthlyStatements.ForEach(l => l.IsSelected = (l == SelectedItem));
        }

        void ViewStatement()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The title is the localized heading followed by the period in parentheses,
                    // for example "(Live)" for the live statement.
                    var title = AppResource.MonthlyStatement + " (" + SelectedItem!.MonthlyStatementPeriod + ")";

                    await _pdfExecutor.ViewAsync
                    (
                        title,
                        SelectedItem.Url,
                        FetchLatestUserAttachmentUrlFromDbApiCacheAsync,
                        FetchLatestUserAttachmentUrlFromFilesApiCacheAsync,
                        false
                    );
                });
            }, true, false);
        }

        /// <summary>
        /// Same as the database-cache lookup, but it reloads the user from the files cache. The
        /// match is by period label.
        /// </summary>
        async Task<string> FetchLatestUserAttachmentUrlFromFilesApiCacheAsync()
        {
            var user = InitialParameter.User;
            var freshUser = await _userRepository.FetchUserApiCacheFilesModeAsync(CurrentSupplier, user.Id);

            // Unlike Initialize, this skips the empty-URL filter. The first attachment with the
            // same period label wins, and the result is null if there are no attachments or none
            // matches.
            return
                freshUser.
                Attachments?.
                Select(a => ToItemViewModel(a)).
                FirstOrDefault(item => item.MonthlyStatementPeriod == SelectedItem!.MonthlyStatementPeriod)?.
                Url;
        }

        /// <summary>
        /// Same matching as the files-cache lookup, but it reloads the user from the database
        /// cache.
        /// </summary>
        async Task<string> FetchLatestUserAttachmentUrlFromDbApiCacheAsync()
        {
            var user = InitialParameter.User;
            var freshUser = await _userRepository.FetchUserApiCacheDbModeAsync(CurrentSupplier, user.Id);

            return
                freshUser.
                Attachments?.
                Select(a => ToItemViewModel(a)).
                FirstOrDefault(item => item.MonthlyStatementPeriod == SelectedItem!.MonthlyStatementPeriod)?.
                Url;
        }
    }
}
