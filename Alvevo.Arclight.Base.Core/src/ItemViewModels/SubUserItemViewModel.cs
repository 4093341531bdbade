/*
 * Wraps one sub-user for a list row, holding selection state and the update and delete permissions
 * passed in by the owning view model. The edit command is enabled only while updating is
 * permitted. It navigates to the user details page in update-sub-user mode, using the owning view
 * model's dialog, background runner and exception handler.
 */
using System;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class SubUserItemViewModel : BaseItemViewModel
    {
        bool _isSelected;
        bool _canSubuserUpdated;
        bool _canSubuserDeleted;

        public SubUserItemViewModel(WpSubUser source, BaseViewModel sender, bool canSubuserUpdated, bool canSubuserDeleted)
        {
            Source = source;
            Sender = sender;

            // A null source gives an empty name; Source itself is kept as passed.
            FullName = source?.FullName ?? string.Empty;
            IsSelected = false;
            CanSubuserUpdated = canSubuserUpdated;
            CanSubuserDeleted = canSubuserDeleted;

            Navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        }

        public WpSubUser Source { get; }

        /// <summary>
        /// The owning view model, used for dialogs, background work and exception handling.
        /// </summary>
        BaseViewModel Sender { get; }

        public string FullName { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool CanSubuserUpdated
        {
            get => _canSubuserUpdated;
            set
            {
                if (_canSubuserUpdated == value)
                {
                    return;
                }

                _canSubuserUpdated = value;
                // The command getter builds a new Command on each read, so raising its change
                // makes bindings fetch one whose canExecute reflects the new value.
                RaisePropertyChanged(() => EditSubUserCommand);
                RaisePropertyChanged(() => CanSubuserUpdated);
            }
        }

        public bool CanSubuserDeleted
        {
            get => _canSubuserDeleted;
            set
            {
                if (_canSubuserDeleted == value)
                {
                    return;
                }

                _canSubuserDeleted = value;
                RaisePropertyChanged(() => CanSubuserDeleted);
            }
        }

        public Command EditSubUserCommand
        {
            get
            {
                return new Command(
                       execute: () =>
                       {
                           OpenSubUserDetailPageInEditMode();
                       },
                       canExecute: () =>
                       {
                           return CanSubuserUpdated;
                       });
            }
        }

        IMvxNavigationService Navigation { get; }

        void OpenSubUserDetailPageInEditMode()
        {
            // The loading indicator is shown before the background work and hidden on both paths:
            // after navigation completes, or before the exception is handed to the owning view
            // model.
            Sender.Dialog.ShowLoading(string.Empty);

            Sender.RunInBackground(
                async () =>
                {
                    try
                    {
                        // The owning view model travels in the parameter together with the
                        // sub-user.
                        var param = new UserDetailsParameter(UserDetailsMode.UpdateSubUser, AppResource.EditSubUser, Source, Sender);

                        await Navigation.GoToUserDetailPageAsync(param);
                        Sender.Dialog.HideLoading();
                    }
                    catch (Exception e)
                    {
                        Sender.Dialog.HideLoading();
                        await Sender.HandleExceptionAsync(e, true);
                    }
                },
                false,
                false);
        }
    }
}
