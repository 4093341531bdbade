/*
 * Shows one customer's details beside a tile map. Tap handlers forward to commands on the bound
 * SelectedUserItemViewModel, and the map code places markers for the billing address and for the
 * device position. MapInitialize must run after that view model is bound. It hands the view model
 * two commands: one reads the map center into MapCenterPoint, and the other moves the address
 * marker there. Device positions come from GetCurrentLocation, which checks location permission on
 * the main thread, fetches a fix and records it in CurrentLocation and AnyCurrentLocation. The
 * capture handler reads those two values later.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.UI.Elements;
using Syncfusion.SfMaps.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    //Refer this link to know about the underlying key implementation of Syncfusion MAP control
    //https://help.syncfusion.com/xamarin/maps/overview#choose-your-tile-provider

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerDetails : ContentView
    {
        /// <summary>
        /// Replaced with a new instance on every GetCurrentLocationAsync call, and its token is
        /// passed to the geolocation request.
        /// </summary>
        private System.Threading.CancellationTokenSource cts;
        public CustomerDetails()
        {
            // Builds the XAML tree so that imageryLayer and sfMap exist before MapInitialize or
            // any handler touches them.
            InitializeComponent();
        }
       

        #region Properties

        // Gets or sets the collection of <see cref="CustomMarker"/>s.

        public System.Collections.ObjectModel.ObservableCollection<CustomMarker> MapMarkers { get; set; } = new System.Collections.ObjectModel.ObservableCollection<CustomMarker>();
        #endregion


        #region Bindable Properties

        /// <summary>
        /// Run by the change-customer tap through Execute, so leaving it unbound makes that tap do
        /// nothing.
        /// </summary>
        public ICommand SelectCustomerCommand
        {
            get { return (ICommand)GetValue(SelectCustomerCommandProperty); }
            set { SetValue(SelectCustomerCommandProperty, value); }
        }
        public static readonly BindableProperty SelectCustomerCommandProperty =
            BindableProperty.Create(
                  propertyName: nameof(SelectCustomerCommand),
                  returnType: typeof(ICommand),
                  declaringType: typeof(CustomerDetails));

        /// <summary>
        /// Most handlers and MapInitialize dereference this without a null check, so it must be
        /// bound before they run.
        /// </summary>
        public SelectedUserItemViewModel SelectedUserItemViewModel
        {
            get { return (SelectedUserItemViewModel)GetValue(SelectedUserItemViewModelProperty); }
            set { SetValue(SelectedUserItemViewModelProperty, value); }
        }
        public static readonly BindableProperty SelectedUserItemViewModelProperty =
            BindableProperty.Create(
                  propertyName: nameof(SelectedUserItemViewModel),
                  returnType: typeof(SelectedUserItemViewModel),
                  declaringType: typeof(CustomerDetails));


        public bool IsChangeButtonVisible
        {
            get { return (bool)GetValue(IsChangeButtonVisibleProperty); }
            set { SetValue(IsChangeButtonVisibleProperty, value); }
        }
        public static readonly BindableProperty IsChangeButtonVisibleProperty =
            BindableProperty.Create(
                  propertyName: nameof(IsChangeButtonVisible),
                  returnType: typeof(bool),
                  declaringType: typeof(CustomerDetails));


        /// <summary>
        /// Visibility is true only when the view model allows switching and a command is bound, and
        /// a null view model counts as false. For example, CanSwitchUsers true with
        /// SelectCustomerCommand null gives false.
        /// </summary>
        private static void UpdateIsChangeButtonVisible(BindableObject bindable, object oldvalue, object newvalue)
        {
            var Instance = (CustomerDetails)bindable;
            var canSwitchUsers = Instance.SelectedUserItemViewModel?.CanSwitchUsers ?? false;
            var hasCommand = Instance.SelectCustomerCommand != null;
            Instance.IsChangeButtonVisible = canSwitchUsers && hasCommand;
        }
        #endregion

        #region Button Events

        /// <summary>
        /// Unlike the other taps, this one goes through Execute, which tolerates a null command and
        /// honours CanExecute.
        /// </summary>
        private void ChangeCustomer_Tapped(object sender, EventArgs e) => Execute(SelectCustomerCommand);
        private void Email_Tapped(object sender, EventArgs e) => SelectedUserItemViewModel.SendEmailCommand.Execute(null);
        private void Phone_Tapped(object sender, EventArgs e) => SelectedUserItemViewModel.CallPhoneCommand.Execute(null);
        /// <summary>
        /// Because the handler is async void, an exception from ShowLocationAsync is raised on the
        /// synchronization context rather than returned to a caller.
        /// </summary>
        private async void Navigation_Tapped(object sender, EventArgs e) => await SelectedUserItemViewModel.ShowLocationAsync();

        private static void Execute(ICommand command)
        {
            // A null command is ignored, and a command that cannot execute is skipped without any
            // message.
            if (command == null)
            {
                return;
            }

            if (command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
        #endregion

        #region Gps
        /// <summary>
        /// Set only by the permission checks in the capture handler and in GetCurrentLocation.
        /// </summary>
        public bool IsGpsPermissionEnable { get; set; }
        /// <summary>
        /// True only while the last GetCurrentLocationAsync call returned a real fix. It is reset
        /// to false at the start of every GetCurrentLocation.
        /// </summary>
        public bool AnyCurrentLocation { get; set; }
        /// <summary>
        /// Holds the last fetched position, or (0, 0) when the fetch failed.
        /// </summary>
        public Location CurrentLocation { get; set; }
        /// <summary>
        /// Resolved from DependencyService on every access rather than cached.
        /// </summary>
        public IGpsDependencyService GpsService => DependencyService.Get<IGpsDependencyService>();

        /// <summary>
        /// Each read creates a new Command, and MapInitialize hands this instance to the view
        /// model.
        /// </summary>
        public ICommand GetMapCenterPointCommand => new Command(() =>
           {
               GetMapCenterPoint();
           }
        );

        public ICommand UpdateLocationCommand => new Command(() =>
        {
            UpdateLocation();
        }
     );

        /// <summary>
        /// Sets the map up from the customer's billing address and then adds the device marker
        /// without moving the map.
        /// </summary>
        public void MapInitialize()
        {
            SelectedUserItemViewModel.GetMapCenterPointCommand = GetMapCenterPointCommand;
            SelectedUserItemViewModel.UpdateLocationCommand = UpdateLocationCommand;

            var User = SelectedUserItemViewModel.User;
            // Every centering in this view uses zoom level 15.
            int zoomLevel = 15;
            double userLatitude = User.BillingAddress.Latitude;
            double userLongitude = User.BillingAddress.Longitude;
            MapMarkers.Clear();
            // A coordinate at or below zero on either axis counts as no address. For example, a
            // billing address of (0, 0) hides the map and only starts a background device-location
            // fetch.
            if (userLatitude <= 0 || userLongitude <= 0)
            {
                SelectedUserItemViewModel.IsMapVisible = false;
                GetCurrentLocation(isNavigate: false);
                return;
            }
            SelectedUserItemViewModel.IsMapVisible = true;
            // GeoCoordinates takes latitude as X and longitude as Y.
            imageryLayer.GeoCoordinates = new Point(userLatitude, userLongitude);
            MapMarkers.Add(new CustomMarker { Latitude = userLatitude.ToString(), Longitude = userLongitude.ToString(), MapMarkerTemplate = MapMarkerTemplate.AddressLocation });


            sfMap.ZoomLevel = zoomLevel;
            GetCurrentLocation(isNavigate: false);
        }

        //Method calls while request for tile url
        private void ImageryLayer_RequestTileUri(object sender, TileUriArgs e)
        {
            //In the below uri we have assigned our tile provider uri, which is enough to render tile imagery in your app.
            var baseTileProviderUri = "http://mt1.google.com/vt/lyrs=m&x=" + e.X.ToString() + "&y=" + e.Y.ToString() + "&z=" + e.ZoomLevel.ToString();
            // Each tile request is answered with a URI built from the tile X, the tile Y and the
            // zoom level that the layer asks for.
            e.Uri = baseTileProviderUri;
        }



        private void CurrentMarkerLocation_Tapped(object sender, EventArgs e)
        {
            // Passing true both refreshes the device marker and recentres the map on it.
            GetCurrentLocation(isNavigate: true);
        }


        #region Capture Current Location
        private void CaptureGpsLocation_Tapped(object sender, EventArgs e)
        {
            // When GPS is off, only the service alert is shown and nothing else runs.
            if (GpsService.IsGpsEnable() == false)
            {
                SelectedUserItemViewModel.GpsLocationServiceAlertCommand.Execute(null);
                return;
            }

            // The queued permission check is not awaited, so the code after this block runs with
            // the flags it already has.
            Device.BeginInvokeOnMainThread(async () =>
            {
                SelectedUserItemViewModel.IsLoadingVisible = true;
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status != PermissionStatus.Granted)
                {
                    // A refusal shows the permission alert and then opens the app's settings page.
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    if (status != PermissionStatus.Granted)
                    {
                        IsGpsPermissionEnable = false;
                        SelectedUserItemViewModel.GpsLocationPermissionAlertCommand.Execute(null);
                        SelectedUserItemViewModel.IsLoadingVisible = false;
                        AppInfo.ShowSettingsUI();
                        return;
                    }
                    IsGpsPermissionEnable = true;
                }
                else
                {
                    IsGpsPermissionEnable = true;
                }
                SelectedUserItemViewModel.IsLoadingVisible = false;

                if (!IsGpsPermissionEnable)
                {
                    SelectedUserItemViewModel.GpsLocationPermissionAlertCommand.Execute(null);
                }
            });

            var User = SelectedUserItemViewModel.User;
            int zoomLevel = 15;
            double userLatitude = User.BillingAddress.Latitude;
            double userLongitude = User.BillingAddress.Longitude;

            //User Confirmed to capture the current location
            if (SelectedUserItemViewModel.IsMapVisible == false)
            {
                // The billing address is unusable, so the map centres on a device position
                // instead.
                if (userLatitude <= 0 || userLongitude <= 0)
                {
                    // An earlier fix is reused without starting a new request.
                    if (AnyCurrentLocation)
                    {
                        SelectedUserItemViewModel.IsMapVisible = true;
                        imageryLayer.GeoCoordinates = new Point(CurrentLocation.Latitude, CurrentLocation.Longitude);
                        sfMap.ZoomLevel = zoomLevel;
                        return;
                    }
                    SelectedUserItemViewModel.IsMapVisible = true;
                    // With no earlier fix, the map is shown and then fetches and centres on the
                    // device position once it arrives.
                    GetCurrentLocation(true);
                    return;
                }
            }
            // When the map was already visible, or has a usable address, the tap opens the popup
            // instead.
            if (SelectedUserItemViewModel.IsMapVisible)
            {
                SelectedUserItemViewModel.ViewPopupWindowCommand.Execute(null);
            }
        }

        public void GetMapCenterPoint()
        {
            // The pixel center of the layer's bounds is converted to geographic coordinates, and
            // the result is stored for UpdateLocation to read.
            var point = imageryLayer.GetLatLonFromPoint(new Point(imageryLayer.MapBounds.Center.X, imageryLayer.MapBounds.Center.Y));
            Point mapCenterPoint = new Point(point.X, point.Y);
            SelectedUserItemViewModel.MapCenterPoint = mapCenterPoint;
        }

        public void UpdateLocation()
        {
            // Only the first address marker is replaced. When there is none, Remove gets null and
            // the call returns false without changing the list.
            var existingLocation = MapMarkers.FirstOrDefault(i => i.MapMarkerTemplate == MapMarkerTemplate.AddressLocation);
            MapMarkers.Remove(existingLocation);
            var location = SelectedUserItemViewModel.MapCenterPoint;
            // MapCenterPoint is read with Y as the latitude and X as the longitude.
            MapMarkers.Add(new CustomMarker { Latitude = location.Y.ToString(), Longitude = location.X.ToString(), MapMarkerTemplate = MapMarkerTemplate.AddressLocation });
        }

        private void GetCurrentLocation(bool isNavigate)
        {
            // Cleared before any async work, so readers see false until a new fix arrives.
            AnyCurrentLocation = false;
            int zoomLevel = 15;
            if (GpsService.IsGpsEnable())
            {
                // Permission checks and prompts run inside a main-thread callback, which the
                // caller does not wait for.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    SelectedUserItemViewModel.IsLoadingVisible = true;
                    var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                        if (status != PermissionStatus.Granted)
                        {
                            IsGpsPermissionEnable = false;
                            SelectedUserItemViewModel.GpsLocationPermissionAlertCommand.Execute(null);
                            SelectedUserItemViewModel.IsLoadingVisible = false;
                            AppInfo.ShowSettingsUI();
                            return;
                        }
                        IsGpsPermissionEnable = true;
                    }
                    else
                    {
                        IsGpsPermissionEnable = true;
                    }

                    if (IsGpsPermissionEnable)
                    {
                        // A failed fetch yields (0, 0), which the check below treats as no fix.
                        CurrentLocation = await GetCurrentLocationAsync();
                        double latitude = CurrentLocation.Latitude;
                        double longitude = CurrentLocation.Longitude;

                        // With no usable fix, the loader is hidden and any existing device marker
                        // stays in place.
                        if (latitude <= 0 || longitude <= 0)
                        {
                            SelectedUserItemViewModel.IsLoadingVisible = false;
                            return;
                        }

                        // Removing the old device marker first keeps a single current-location
                        // marker in the list.
                        var location = MapMarkers.FirstOrDefault(i => i.MapMarkerTemplate == MapMarkerTemplate.CurrentLocation);
                        if (location != null)
                        {
                            MapMarkers.Remove(location);
                        }

                        MapMarkers.Add(new CustomMarker { Latitude = latitude.ToString(), Longitude = longitude.ToString(), MapMarkerTemplate = MapMarkerTemplate.CurrentLocation });
                        // Only navigating calls move the map, and background refreshes just update
                        // the marker.
                        if (isNavigate)
                        {
                            imageryLayer.GeoCoordinates = new Point(latitude, longitude);
                            sfMap.ZoomLevel = zoomLevel;
                        }
                    }
                    else
                    {
                        if (!isNavigate)
                        {
                            return;
                        }
                        else
                        {
                            if (!NavigateToCurrentLocation())
                            {
                                SelectedUserItemViewModel.GpsLocationPermissionAlertCommand.Execute(null);
                            }
                        }
                    }
                    // Reached after a successful fix, and it hides the loader that was shown at
                    // the start of this callback.
                    SelectedUserItemViewModel.IsLoadingVisible = false;
                });
            }
            else
            {
                // With GPS off, a non-navigating call does nothing. A navigating call falls back
                // to the stored marker and shows the service alert when no marker exists.
                if (!isNavigate)
                {
                    return;
                }
                else
                {
                    if (!NavigateToCurrentLocation())
                    {
                        SelectedUserItemViewModel.GpsLocationServiceAlertCommand.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true after centring on the existing device marker, or false when no such marker
        /// exists, in which case the map is left unchanged.
        /// </summary>
        private bool NavigateToCurrentLocation()
        {
            int zoomLevel = 15;
            var location = MapMarkers.FirstOrDefault(i => i.MapMarkerTemplate.Equals(MapMarkerTemplate.CurrentLocation));
            if (location != null)
            {
                imageryLayer.GeoCoordinates = new Point(Convert.ToDouble(location.Latitude), Convert.ToDouble(location.Longitude));
                sfMap.ZoomLevel = zoomLevel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for a best-accuracy fix with a ten-second timeout. A null result and every
        /// exception both return (0, 0) with AnyCurrentLocation set to false, so callers treat
        /// failure the same as having no fix.
        /// </summary>
        private async System.Threading.Tasks.Task<Location> GetCurrentLocationAsync()
        {
            Location emptyLocation = new Location(0, 0);
            try
            {
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));

                cts = new System.Threading.CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    AnyCurrentLocation = true;
                    return location;
                }
                else
                {
                    AnyCurrentLocation = false;
                    return emptyLocation;
                }
            }
            catch (FeatureNotSupportedException)
            {
                AnyCurrentLocation = false;
                return emptyLocation;
            }
            catch (FeatureNotEnabledException)
            {
                AnyCurrentLocation = false;
                return emptyLocation;
            }
            catch (PermissionException)
            {
                AnyCurrentLocation = false;
                return emptyLocation;
            }
            catch (Exception)
            {
                AnyCurrentLocation = false;
                return emptyLocation;
            }
        }
        #endregion
        #endregion
    }
}
