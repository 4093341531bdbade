/*
 * Lists the user accounts linked to a phone number or email and signs in as the one that is
 * tapped. Initialize filters and sorts the users from the navigation parameter. SelectItem signs
 * in with the chosen email and, on success, navigates to the suppliers list with the navigation
 * stack cleared.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using Alvevo.SharedLibrary.ExtensionMethods;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class UsersViewModel : BaseViewModel<UsersParameter>
    {
        readonly IAzureService _azure;

        public UsersViewModel(IAzureService azure)
        {
            _azure = azure;
        }

        bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        ObservableCollection<UserSuppliers> _items = new ObservableCollection<UserSuppliers>();
        public ObservableCollection<UserSuppliers> Items
        {
            get => _items;
            set
            {
                // Uses reference comparison, so assigning the same collection instance raises no
                // change.
                if (Equals(Items, value))
                    return;

                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Uses the phone message when Email is null, empty or whitespace; for example, Email " "
        /// with a phone set gives the phone message. Otherwise it uses the email message.
        /// </summary>
        public string Message => string.IsNullOrWhiteSpace(InitialParameter.Email)
            ? string.Format(AppResource.SelectUserLinkedToPhoneMessage, InitialParameter.Phone)
            : string.Format(AppResource.SelectUserLinkedToEmailMessage, InitialParameter.Email);

        public bool IsMessageVisible => InitialParameter.ToShowMessage;

        public override string Title => AppResource.Users;

        public override Task Initialize()
        {
            // Drops entries that have no User or no supplier items, then orders the rest by email.
            Items = InitialParameter.UserSuppliers.Where(w => w.User != null && !w.UserSuppliersItems.IsNullOrEmpty()).OrderBy(e => e.Email).ToObservableCollection();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Each read builds a new Command instance.
        /// </summary>
        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(SelectItem);

        void SelectItem(ItemTappedEventArgs item)
        {
            RunInBackground(async () =>
            {
                Dialog.ShowLoading();
                try
                {

                    var supplierUser = item.ItemData as UserSuppliers;
                    var result = await _azure.SignIn(supplierUser.Email);

                    // A false sign-in result leaves the user on this list with no navigation.
                    if (result)
                    {
                        await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack));
                    }

                }
                finally
                {
                    // Placed in finally so the loading dialog is dismissed even when sign-in
                    // throws.
                    Dialog.HideLoading();
                }
            });
        }
    }
}
