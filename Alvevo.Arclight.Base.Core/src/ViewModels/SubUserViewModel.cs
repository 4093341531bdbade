/*
 * Shows the current user's sub-users and lets them create new ones or delete the selected ones.
 * The list is loaded in the background when the view model initializes and on every reload.
 * Deletion ends by running the same load again, so the list is refreshed after deletions. Each row
 * view model receives this view model and the update and delete permission flags read at load
 * time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SubUserViewModel : BaseViewModel
    {
        private readonly IFetchService _fetchService;

        private ObservableCollection<SubUserItemViewModel> _subUserList;

        public SubUserViewModel(IFetchService fetchService)
        {
            _fetchService = fetchService;
        }

        /// <summary>
        /// Starts loading in the background and returns a completed task at once, so callers,
        /// including `ReloadAsync`, do not wait for the data.
        /// </summary>
        public override Task Initialize()
        {
            RunInBackground(async () =>
            {
                try
                {
                    Dialog.ShowLoading();

                    // Set data source
                    SubUserList = await GetSubUsersViaApiAsync();
                    // Raises the list change again even when the setter skipped it because the
                    // same reference was assigned.
                    UpdateUi();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

                // Reached after both success and failure, so the loading indicator is always
                // hidden.
                Dialog.HideLoading();
            });

            return Task.CompletedTask;
        }

        private void UpdateUi()
        {
            RaisePropertyChanged(() => SubUserList);
        }

        private async Task<ObservableCollection<SubUserItemViewModel>> GetSubUsersViaApiAsync()
        {
            var currentUser = Session.CurrentUser;

            try
            {
                // Requests only the first page with a size of 5000, so at most that many sub-users
                // are listed.
                var defaultPageNo = 1;
                var defaultBigPageSize = 5000;

                var paginatedResponse = await _fetchService.GetSubUsersAsync(CurrentSupplier, currentUser, defaultPageNo, defaultBigPageSize);
                // A null response or missing data gives an empty list instead of a null one.
                var items = paginatedResponse?.Data ?? new List<WpSubUser>();

                // Each row receives this view model and the current update and delete permissions.
                // Permission changes reach the rows only after the next load.
                return new ObservableCollection<SubUserItemViewModel>(items.Select(i =>
                    new SubUserItemViewModel(i, this, CanSubuserUpdated, CanSubuserDeleted)).ToList());
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // On failure the exception is handled here and an empty list is returned, so the
                // screen shows no rows instead of stale ones.
                return new ObservableCollection<SubUserItemViewModel>();
            }
        }

        #region Command

        public Command DeleteCommand => new Command(() =>
        {
            DeleteSubUsersInBackground();
        });

        public Command AddCommand => new Command(() =>
        {
            OpenSubUserFormPageForCreateMode();
        });

        #endregion

        #region Public Properties
        public override string Title => AppResource.SubUser;

        public ObservableCollection<SubUserItemViewModel> SubUserList
        {
            get => _subUserList;
            private set
            {
                if (Equals(SubUserList, value))
                {
                    return;
                }

                _subUserList = value;
                RaisePropertyChanged(() => SubUserList);
            }
        }

        public string SupplierName => CurrentSupplier?.Name ?? "";

        public string CurrentUserFullName => Session.CurrentUser?.GetFullName() ?? "";

        public string SupplierLogoUrl => CurrentSupplier?.LogoUrl ?? "";

        /// <summary>
        /// Each permission flag is read from the current user on every access, checked against the
        /// named capability string.
        /// </summary>
        public bool CanSubuserCreated => Session.CurrentUser.Can("create_subusers");

        public bool CanSubuserUpdated => Session.CurrentUser.Can("update_subusers");

        public bool CanSubuserDeleted => Session.CurrentUser.Can("delete_subusers");
        
        #endregion
        private void OpenSubUserFormPageForCreateMode()
        {
            // Shows the loading indicator before the background work starts, then hides it after
            // navigation returns or when an error occurs.
            Dialog.ShowLoading(string.Empty);

            RunInBackground(async () =>
            {
                try
                {
                    // Opens the user detail form in create mode with id 0, passing this view model
                    // along with the parameters.
                    var parameter = new UserDetailsParameter(UserDetailsMode.CreateSubUser, AppResource.AddSubUser,
                        0, this);

                    await Navigation.GoToUserDetailPageAsync(parameter);

                    Dialog.HideLoading();
                }
                catch (Exception ex)
                {
                    Dialog.HideLoading();
                    await HandleExceptionAsync(ex);
                }
            });
        }

        private void DeleteSubUsersInBackground()
        {
            RunInBackground(async () =>
            {
                // Nothing is deleted unless the user confirms.
                if (!await Dialog.ConfirmAsync(AppResource.SubUserPromptDelete))
                {
                    return;
                }

                var currentUser = Session.CurrentUser;

                // Sends a delete request for each row marked as selected. The success alert and
                // reload follow once the loop has gone through every row.
                foreach (var subUser in SubUserList)
                {
                    if (subUser.IsSelected)
                    {
                        _fetchService.DeleteSubUser(CurrentSupplier, currentUser, subUser.Source);
                    }
                }

                Dialog.Alert(AppResource.SubUserDeleteSuccess);
                await Initialize();
            });
        }

        public override Task ReloadAsync()
        {
            return Initialize();
        }
    }
}
