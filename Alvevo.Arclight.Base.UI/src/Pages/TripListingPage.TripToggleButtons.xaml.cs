/*
 * Drives a trip list page that switches between outstanding and past trips. The constructor labels
 * the two toggle buttons, gives the trip form its warehouse and vehicle type lists, and runs the
 * toggle handler that matches the view model's mode, so the button colours, the loaded list and
 * pull-to-refresh all start in step. Each time the page appears, it clears the selection, resets
 * the form, reloads the active list, and rebinds the list view whenever the view model raises
 * TripListChanged.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Alvevo.SharedLibrary.Commons;
using Alvevo.Arclight.Base.UI.CustomControls;
using Alvevo.Arclight.Base.UI.CustomControls.CustomNavigationDrawer;
using Alvevo.Arclight.Base.UI.Enums;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripListingPage : BaseContentPage<TripListingViewModel>
    {
        public TripListingPage()
        {
            InitializeComponent();

            CurrentTripsToggleBtn.Text = "Outstanding".L();
            HistoryTripsToggleBtn.Text = "Trip history".L();

            WelnotoTripForm.Warehouses = ContextRepo.Warehouses;
            WelnotoTripForm.VehicleTypes = ContextRepo.VehicleTypes;

            // The click handlers are called directly here so that start-up goes through the same
            // path as a user tap.
            if (ViewModel.IsCurrentTripMode)
            {
                CurrentTripsToggleBtn_Clicked(this, EventArgs.Empty);
            }
            else
            {
                HistoryTripsToggleBtn_Clicked(this, EventArgs.Empty);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Sizes pages to the rows that fit the height, rounding down: a height of 700 gives
            // 15.
            SfListView.DataSource.DataPager.PageSize = (int) Math.Floor(height / 44);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The selection is cleared before the reload, so no trip stays selected on return.
            ViewModel.SelectedTrip = null;

            WelnotoTripForm.Reset(false);

            if (ViewModel.IsCurrentTripMode)
            {
                ViewModel.LoadCurrentTripsCommand.Execute(null);
            }
            else
            {
                ViewModel.LoadHistoryTripsCommand.Execute(null);
            }

            // A new subscription is made on each appearance, and DisposeWith ties its lifetime to
            // the page.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    ev => ViewModel.TripListChanged += ev,
                    ev => ViewModel.TripListChanged -= ev)
                .Subscribe(e =>
                {
                    // The whole source is reassigned, so the list shows whatever collection the
                    // view model now holds.
                    SfListView.ItemsSource = ViewModel.TripList;
                })
                .DisposeWith(this);
        }

        private void CurrentTripsToggleBtn_Clicked(object sender, EventArgs e)
        {
            ViewModel.IsCurrentTripMode = true;

            CurrentTripsToggleBtn.TextColor = ColorStore.SoftCornflowerBlue;
            HistoryTripsToggleBtn.TextColor = ColorStore.DelRioAsh;

            ViewModel.LoadCurrentTripsCommand.Execute(null);

            // Pull-to-refresh is offered only in outstanding mode; the history handler turns it
            // off.
            SfListView.AllowPullToRefresh = true;
        }

        private void HistoryTripsToggleBtn_Clicked(object sender, EventArgs e)
        {
            ViewModel.IsCurrentTripMode = false;

            HistoryTripsToggleBtn.TextColor = ColorStore.SoftCornflowerBlue;
            CurrentTripsToggleBtn.TextColor = ColorStore.DelRioAsh;

            ViewModel.LoadHistoryTripsCommand.Execute(null);

            SfListView.AllowPullToRefresh = false;
        }
    }
}
