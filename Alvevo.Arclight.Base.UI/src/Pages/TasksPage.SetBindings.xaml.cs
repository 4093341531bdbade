/*
 * Binds the tasks page to its view model and handles taps on it. After the XAML components are
 * built, SetBindings links the title, popup flag, feed list, refresh state and selected user's
 * company name to view-model properties, then attaches tap handlers in a callback that receives
 * the view model. Both handlers use the view model's IsBusy flag as a guard, so a tap is ignored
 * while another is being handled.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MvvmCross.Forms.Presenters.Attributes;

using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class TasksPage : BaseContentPage<TasksViewModel>
    {
        #region Member

        #region Properties

        #endregion

        #endregion

        #region Constructor & Destructor

        public TasksPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it reads listViewFeed and
            // filterUserItemView, which the generated XAML code creates.
            SetBindings();
        }

        #endregion

        #region Methods

        #region Private

        void SetBindings()
        {
            #region Navigation Bar

            _SetBinding(Title, vm => vm?.Title);

            #endregion

            #region UI

            _SetBinding(IsPopupVisible, vm => vm?.IsPopupVisible);

            // OneWay: the list only reads Items and never writes back to the view model.
            _SetBinding(listViewFeed.DataSource, vm => vm?.Items,
                        mode: BindingMode.OneWay);

            _SetBinding(listViewFeed.RefreshCommand, vm => vm?.ReloadCommand);

            _SetBinding(listViewFeed.IsRefreshing, vm => vm?.IsRefreshing,
                        mode: BindingMode.OneWay);

            _SetBinding(filterUserItemView.CompanyName, vm => vm?.SelectedUser?.CompanyName);

            #endregion

            #region Delegates

            // The handlers are assigned with =, not +=, so each run of this callback replaces the
            // previous handlers instead of stacking them.
            _SetBinding(this, vm => vm, vm =>
            {
                listViewFeed.ItemTapped = async (s, e) =>
                {
                    if (vm.IsBusy) return;

                    vm.IsBusy = true;

                    var item = e.DataItem as TaskItemViewModel;

                    // IsBusy is reset before returning, or every later tap would be ignored.
                    if (item == null)
                    {
                        vm.IsBusy = false;

                        return;
                    }

                    // Processing tasks open at once; done and other tasks first show an alert, and
                    // only "Show Details", which returns true, runs the command.
                    if (item.IsTaskProcessing)
                    {
                        vm.PerformTaskCommand?.Execute(item);
                    }
                    else if (item.IsTaskDone)
                    {
                        var alertResult = await DisplayAlert("Information",
                                                        $"This task is already done by '{item.Agent}'",
                                                        "Show Details",
                                                        "Cancel");

                        if (alertResult)
                        {
                            vm.PerformTaskCommand?.Execute(item);
                        }
                    }
                    else
                    {
                        var alertResult = await DisplayAlert("Confirmation",
                                                             "What do you want to do with this task?",
                                                             "Show Details",
                                                             "Cancel");

                        if (alertResult)
                        {
                            vm.PerformTaskCommand?.Execute(item);
                        }
                    }

                    // Cleared only after the awaited alert closes, so taps made while the alert is
                    // open are ignored.
                    vm.IsBusy = false;
                };

                filterUserItemView.Tapped = (s, e) =>
                {
                    if (vm.IsBusy) return;

                    vm.IsBusy = true;

                    // With SelectedUser null, the ?. in the CompanyName binding yields null.
                    vm.SelectedUser = null;

                    vm.IsBusy = false;
                };
            });

            #endregion
        }

        #endregion

        #endregion
    }
}
