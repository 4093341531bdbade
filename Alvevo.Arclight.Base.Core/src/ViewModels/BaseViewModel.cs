/*
 * Serves as the common base for MvvmCross view models. The constructor resolves shared services
 * from the container, starts a cooldown-limited check of the signed-in user, and wires popup
 * visibility changes to overridable hooks. Background work goes through RunInBackground, which
 * keeps a shared busy counter mirrored into a derived IsBusy property and routes failures by kind:
 * web errors to no-internet messages, recoverable local database errors to a confirm-and-clear
 * flow, and everything else to HandleExceptionAsync. The Ensure helpers drop repeated calls while
 * a flag or per-key entry is set. ViewAppeared records the instance in a static recent list and
 * runs the concurrent login check before marking the view visible, and ViewDestroy unsubscribes
 * and cancels a pending close result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PhoneNumbers;
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using System.Reactive.Linq;
using System.ComponentModel;
using System.Linq.Expressions;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using Xamarin.Essentials;
using Alvevo.SharedLibrary.Models.Exceptions;
using Xamarin.Forms.StateSquid;
using System.Collections.Specialized;
using System.Collections;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public abstract partial class BaseViewModel : MvxViewModel, IBaseViewModel
    {
        /// <summary>
        /// Clears local data before sign-out in SignOutAndGoToSignInPage; the database-recovery
        /// paths resolve the same service again from the container rather than using this field.
        /// </summary>
        protected readonly IDataClearanceService DataClearance;
        /// <summary>
        /// Explicit announcement text; when it is null or empty, AnnouncementText falls back to the
        /// cloud settings notification text.
        /// </summary>
        private string _announcementText;
        /// <summary>
        /// Explicit flag; IsShowingAnnouncement combines it with whether the cloud notification
        /// text is non-empty.
        /// </summary>
        private bool _isShowingAnnouncement;
        private readonly INotificationCenterService _notificationCenterService;

        /// <summary>
        /// Every service is resolved from the MvvmCross container here, so the container must be
        /// set up before any view model is built. ValidateCurrentUser runs after Session is
        /// assigned because it reads the session. The two OnChanged subscriptions forward popup
        /// visibility changes to the virtual hooks. Their IDisposable results are not kept, so they
        /// stay attached for the life of the object. With toRunImmediately false, the hooks fire
        /// only on real changes.
        /// </summary>
        public BaseViewModel()
        {
            AppCenter = MvvmCross.Mvx.IoCProvider.Resolve<IAppCenterService>();
            Navigation = MvvmCross.Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            Dialog = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
            Session = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();
            Settings = MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>();
            Analytics = MvvmCross.Mvx.IoCProvider.Resolve<IAnalyticsService>();
            AppConfiguration = MvvmCross.Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            Preferences = MvvmCross.Mvx.IoCProvider.Resolve<IFastPreferencesService>();
            SupplierRepository = MvvmCross.Mvx.IoCProvider.Resolve<ISupplierRepository>();
            SignOut = MvvmCross.Mvx.IoCProvider.Resolve<ISignOutService>();
            NavigationStack = MvvmCross.Mvx.IoCProvider.Resolve<INavigationStackInfo>();
            _notificationCenterService = MvvmCross.Mvx.IoCProvider.Resolve<INotificationCenterService>();
            DataClearance = MvvmCross.Mvx.IoCProvider.Resolve<IDataClearanceService>();

            ValidateCurrentUser();

            OnChanged(this, () => IsPopupVisible, () => { OnPopupVisibilityChanged(IsPopupVisible);}, false);
            OnChanged(this, () => IsPopupWindowVisible, () => { OnPopupWindowVisibilityChanged(IsPopupWindowVisible);}, false);
        }

        public abstract string Title { get; }

        protected IAppCenterService AppCenter { get; }
        protected IMvxNavigationService Navigation { get; }
        public IUserDialogs Dialog { get; }
        /// <summary>
        /// These flags read the build configuration from AppConfiguration on each access; IsDirect
        /// covers both direct and white-label builds.
        /// </summary>
        public bool IsRep => AppConfiguration.IsRep;
        public bool IsInventory => AppConfiguration.IsInventory;
        public bool IsDrive => AppConfiguration.IsDrive;
        public bool IsDirect => AppConfiguration.IsDirectOrWhiteLabel;
        public ISessionService Session { get; }
        protected ISettingsService Settings { get; }
        protected IAnalyticsService Analytics { get; }
        internal IAppConfigurationService AppConfiguration { get; }
        protected IFastPreferencesService Preferences { get; }
        public ISupplierRepository SupplierRepository { get; }
        protected ISignOutService SignOut { get; }
        /// <summary>
        /// IsIos and IsRunningInAndroid use Xamarin.Forms Device.RuntimePlatform, while
        /// IsUsingAndroid uses Xamarin.Essentials DeviceInfo.
        /// </summary>
        public bool IsIos => IsRunningInIos;
        public static bool IsRunningInIos => Device.RuntimePlatform == Device.iOS;

        public bool IsAndroid => IsRunningInAndroid;
        protected static bool IsUsingAndroid => DeviceInfo.Platform == DevicePlatform.Android;
        public bool IsRunningInAndroid => Device.RuntimePlatform == Device.Android;
        public string AnnouncementText
        {
            get
            {
                // Example: with the field empty and the cloud notification text set, the getter
                // returns the cloud text; once a non-empty value is assigned, that value takes
                // precedence.
                if (_announcementText.IsNullOrEmpty())
                {
                    return SettingsService.GetNotificationText(Settings.CloudSettings);
                }

                return _announcementText;
            }
            set
            {
                // Equality is checked against the stored field, not the fallback, so assigning the
                // cloud text to an empty field still stores it and raises the change.
                if (string.Equals(_announcementText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _announcementText = value;
                RaisePropertyChanged();
            }
        }

        public bool IsShowingAnnouncement
        {
            get
            {
                // Setting false clears only the explicit flag; the getter still reports true while
                // the cloud notification text is non-empty.
                if (_isShowingAnnouncement)
                {
                    return _isShowingAnnouncement;
                }

                return !string.IsNullOrEmpty(SettingsService.GetNotificationText(Settings.CloudSettings));
            }
            set
            {
                if (_isShowingAnnouncement == value)
                {
                    return;
                }

                _isShowingAnnouncement = value;
                RaisePropertyChanged();
            }
        }

        protected INavigationStackInfo NavigationStack { get; }
        /// <summary>
        /// Only NetworkAccess.Internet counts as online; constrained, local or unknown access all
        /// give false.
        /// </summary>
        public bool IsOnline => Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;

        private bool _isRefreshing;
        private bool _isLoading;
        private bool _isPopupVisible;
        private bool _isMenuVisible;
        private bool _isPopupWindowVisible;
        private bool _isPopupWindowBackgroudDismissEnable;
        private bool _isViewVisible;
        private bool _isCheckConcurrentLoginDisabled;
        private bool _isNavigating;
        private bool _isButtonPressed;
        private State _currentState;
        /// <summary>
        /// Number of running background jobs that show the loading indicator; changed only through
        /// BusyProcessesCount.
        /// </summary>
        private int _busyProcessesCount;
        /// <summary>
        /// Completion source that ViewDestroy cancels when the view finishes while its task is
        /// still pending.
        /// </summary>
        private TaskCompletionSource<object> _closeCompletionSource;
        /// <summary>
        /// Per-key in-progress flags for EnsureSingleOperationAsync; an entry is set back to false,
        /// not removed, when its operation ends.
        /// </summary>
        private IDictionary<string, bool> _isOperating = new Dictionary<string, bool>();
        private string _unreadNotificationsCount;
        private IFetchService _fetchService;
        private IDeviceService _deviceService;

        public static DisplayInfo MainDisplayInfo => DeviceDisplay.MainDisplayInfo;

        /// <summary>
        /// Compares raw display pixels: a device counts as small only when the width is at most 768
        /// and the height at most 1440. Example: 720 x 1280 gives true, 1080 x 1920 gives false,
        /// and 768 x 1600 gives false because the height exceeds its limit.
        /// </summary>
        public static bool IsASmallDevice()
        {
            var displayInfo = MainDisplayInfo;
            var rawScreenWidth = displayInfo.Width;
            var rawScreenHeight = displayInfo.Height;
            var isScreenWidthBelowLimit = (rawScreenWidth <= 768);
            var isScreenHeightBelowLimit = (rawScreenHeight <= 1440);

            return isScreenWidthBelowLimit && isScreenHeightBelowLimit;
        }

        public bool IsSmallDevice => IsASmallDevice();

        /// <summary>
        /// A quarter of the raw display height in pixels; for a display 1920 pixels high this is
        /// 480.
        /// </summary>
        public static double MinPopupHeight() => MainDisplayInfo.Height * 0.25;

        /// <summary>
        /// When the session has no supplier in a direct B2C build, the getter blocks on
        /// GetB2CSupplierAsync and stores the result in the session, so later reads take the first
        /// branch. In any other build a missing supplier yields null.
        /// </summary>
        internal virtual Supplier CurrentSupplier
        {
            get
            {
                var supplier = Session.Supplier;
                if (supplier == null && IsDirectB2C)
                {
                    var supplierTask = SupplierRepository.GetB2CSupplierAsync();
                    var task = supplierTask;
                    var result = task.Result;
                    Session.SetCurrentSupplier(result);
                    return result;
                }

                return supplier;
            }
        }

        /// <summary>
        /// Both return an empty string instead of null when there is no current supplier.
        /// </summary>
        public string CurrentSupplierName => CurrentSupplier is { } cs ? cs.Name : string.Empty;
        public string CurrentSupplierLogoUrl => CurrentSupplier is { } cs ? cs.LogoUrl : string.Empty;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changes are observed by the constructor subscription, which passes the new value to
        /// OnPopupVisibilityChanged.
        /// </summary>
        public virtual bool IsPopupVisible
        {
            get => _isPopupVisible;
            set
            {
                if (_isPopupVisible == value)
                {
                    return;
                }

                _isPopupVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool IsMenuVisible
        {
            get => _isMenuVisible;
            set
            {
                if (_isMenuVisible == value)
                {
                    return;
                }

                _isMenuVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changes are observed by the constructor subscription, which passes the new value to
        /// OnPopupWindowVisibilityChanged.
        /// </summary>
        public bool IsPopupWindowVisible
        {
            get => _isPopupWindowVisible;
            set
            {
                if (_isPopupWindowVisible == value)
                {
                    return;
                }

                _isPopupWindowVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool IsPopupWindowBackgroudDismissEnable
        {
            get => _isPopupWindowBackgroudDismissEnable;
            set
            {
                if (_isPopupWindowBackgroudDismissEnable == value)
                {
                    return;
                }

                _isPopupWindowBackgroudDismissEnable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set only by ViewAppeared and ViewDisappeared; CheckLoginInBackground reads it to skip
        /// the check when the view is already visible.
        /// </summary>
        public bool IsViewVisible {
            get => _isViewVisible;
            private set
            {
                if (_isViewVisible == value)
                {
                    return;
                }

                _isViewVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// When true, CheckLoginInBackground does nothing, so a page can opt out of the concurrent
        /// login check.
        /// </summary>
        public bool IsCheckConcurrentLoginDisabled
        {
            get => _isCheckConcurrentLoginDisabled;
            set
            {
                if (_isCheckConcurrentLoginDisabled == value)
                {
                    return;
                }

                _isCheckConcurrentLoginDisabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Guard flag for EnsureSingleNavigationAsync; it raises PropertyChanged so views can react
        /// while a navigation runs.
        /// </summary>
        public bool IsNavigating
        {
            get => _isNavigating;
            set
            {
                if (_isNavigating == value)
                {
                    return;
                }

                _isNavigating = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Guard flag shared by EnsureOneButtonPressedAsync and EnsureOneButtonPressed, so a press
        /// guarded by either one blocks the other.
        /// </summary>
        public bool IsButtonPressed
        {
            get => _isButtonPressed;
            set
            {
                if (_isButtonPressed == value)
                {
                    return;
                }

                _isButtonPressed = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The setter compares by reference. Entries changed through EnsureSingleOperationAsync
        /// mutate the dictionary in place and raise no PropertyChanged for this property.
        /// </summary>
        public IDictionary<string, bool> IsOperating        
        {
            get => _isOperating;
            set
            {
                if (Equals(IsOperating, value))
                {
                    return;
                }

                _isOperating = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each of these getters builds a new Command on every read, and each one routes to a
        /// method in the command and popup regions below.
        /// </summary>
        public ICommand ReloadCommand => new Command(() => ReloadWithRefreshingIndicator());

        public ICommand GoBackCommand => new Command(async () => await GoBackAsync());

        public ICommand ShowPopupCommand => new Command(ShowPopup);

        public ICommand ShowMenuCommand => new Command(ShowMenu);

        public ICommand ShowPopupWindowCommand => new Command(ShowPopupWindow);

        public State CurrentState
        {
            get => _currentState;
            set
            {
                if (_currentState == value)
                {
                    return;
                }
                
                _currentState = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changing the count raises PropertyChanged and then mirrors count &gt; 0 into an IsBusy
        /// property of the derived class, if it has one. Example: two overlapping jobs raise the
        /// count to 2, and IsBusy stays true until both have brought it back to 0.
        /// </summary>
        protected virtual int BusyProcessesCount
        {
            get => _busyProcessesCount;
            set
            {
                if (_busyProcessesCount == value)
                {
                    return;
                }

                _busyProcessesCount = value;
                RaisePropertyChanged();
                UpdateIsBusyPropertyOfInheritingClass();
            }
        }

        /// <summary>
        /// Static, so it is shared by all view models. It holds the most recently appeared
        /// instances, newest first, capped at ten, and keeps references to those instances.
        /// </summary>
        private static List<BaseViewModel> LastViewModels { get; set; } = new List<BaseViewModel>();
        /// <summary>
        /// Appends each type name followed by a comma, so two entries give
        /// "AViewModel,BViewModel,". An empty list gives an empty string.
        /// </summary>
        public static string GetLastViewModelText()
        {
            var output = string.Empty;
            if (LastViewModels == null)
            {
                LastViewModels = new List<BaseViewModel>() { }; 
            }
            foreach (var viewModel in LastViewModels)
            {
                output += (viewModel.GetType().Name + ",");
            }

            return output;
        }

        /// <summary>
        /// Inserts this instance at the front and trims the list back to ten once it grows past
        /// that. CheckLoginInBackground runs before IsViewVisible is set to true because it returns
        /// early when the view is already visible. On each appearance after a disappearance the
        /// flag is still false here, so the check starts.
        /// </summary>
        public override void ViewAppeared()
        {
            LastViewModels.Insert(0, this);
            if (LastViewModels.Count > 10)
            {
                LastViewModels = LastViewModels.Take(10).ToList();
            }
            PrintingService.PrintDebugInfo($"todo: debug: ViewAppeared(), GetType():[{GetType()}]");
            base.ViewAppeared();
            CheckLoginInBackground();
            IsViewVisible = true;
        }

        public override void ViewDisappeared()
        {
            // Clearing the flag lets the concurrent login check run again the next time the view
            // appears.
            IsViewVisible = false;
            base.ViewDisappeared();
        }

        #region Task runners

        /// <summary>
        /// Fire-and-forget: the wrapper starts on TaskScheduler.Current and nothing is returned, so
        /// callers cannot await completion. Exceptions do not escape. Web errors go to
        /// HandleNoInternet, recoverable local database errors go to the clearing flow, and
        /// anything else goes to HandleExceptionAsync. The finally block decrements the counter
        /// only when it was incremented, which keeps BusyProcessesCount balanced, and then calls
        /// OnBackgroundProcessFinished.
        /// </summary>
        protected virtual void RunInBackground(Action action, bool shouldPromptWhenNoInternet = false, bool hideLoadingIndicator = false)
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (!hideLoadingIndicator)
                    {
                        BusyProcessesCount++;
                    }

                    // The action itself runs on the main thread; the counter updates and error
                    // handling stay in the wrapper.
                    await Device.InvokeOnMainThreadAsync(action);
                }
                catch (Exception ex) when (ex.IsWebException())
                {
                    PrintingService.PrintDebugInfo(ex);
                    HandleNoInternet(ex, shouldPromptWhenNoInternet);
                }
                catch (Exception ex) when (ex.IsRecoverableLiteDbRelatedException())
                {
                    await ClearDatabaseAndNavigateBackAsync(ex);
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex, shouldPromptWhenNoInternet);
                }
                finally
                {
                    if (!hideLoadingIndicator)
                    {
                        BusyProcessesCount--;
                    }

                    OnBackgroundProcessFinished();
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
        }

        /// <summary>
        /// Hook called after each background run in either RunInBackground overload, on success or
        /// failure; empty by default.
        /// </summary>
        protected virtual void OnBackgroundProcessFinished() { }

        /// <summary>
        /// Blocks the calling thread until HandleExceptionAsync completes and returns its result,
        /// which is always true.
        /// </summary>
        public bool HandleException(Exception ex, bool shouldPromptWhenNoInternet = false)
            => HandleExceptionAsync(ex, shouldPromptWhenNoInternet).Result;

        /// <summary>
        /// Logs and tracks the exception first. Users with the debug capability see the full
        /// exception text; for an OfflineModeException they see only a notice, and handling stops
        /// there. Otherwise, recoverable local database errors start the clearing flow and web
        /// errors go to HandleNoInternet. All other errors are tracked again, with an alert for
        /// users whose CanDebug is set. The result is always true.
        /// </summary>
        public async Task<bool> HandleExceptionAsync(Exception ex, bool shouldPromptWhenNoInternet = false)
        {
            PrintingService.PrintDebugInfo(ex);

            AppCenter.TrackError(ex);

            if (Session.CurrentUser?.Can("debug") ?? false)
            {
                if (ex is OfflineModeException)
                {
                    Dialog.Alert("Offline mode is turned on.");
                    return true;
                }

                Dialog.Alert(ex.ToString());
            }

            if (ex.IsRecoverableLiteDbRelatedException())
            {
                await ClearDatabaseAndNavigateBackAsync(ex);
            }
            else if (ex.IsWebException())
            {
                HandleNoInternet(ex, shouldPromptWhenNoInternet);

            }
            else
            {
                if (Session.CurrentUser?.CanDebug ?? false)
                {
                    Dialog.Alert(ex.ToString());
                }

                AppCenter.TrackError(ex);
            }

            return true;
        }
        /// <summary>
        /// Returns at once, without running the action, while another navigation is in progress.
        /// The flag stays set for 200 ms after the action finishes, so a repeated tap in that
        /// window is dropped. Exceptions from the action are tracked and swallowed, and the flag is
        /// cleared in finally either way. The result is always true.
        /// </summary>
        public async Task<bool>  EnsureSingleNavigationAsync(Func<Task> action)
        {
            if (IsNavigating)
            {
                return true;
            }

            try
            {
                IsNavigating = true;
                await action.Invoke();
                await Task.Delay(200);
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as EnsureSingleNavigationAsync, but keyed on IsButtonPressed: a second
        /// press during the action or the following 200 ms is ignored, and the result is always
        /// true.
        /// </summary>
        public async Task<bool> EnsureOneButtonPressedAsync(Func<Task> action)
        {
            if (IsButtonPressed)
            {
                return true;
            }

            try
            {
                IsButtonPressed = true;
                await action.Invoke();
                await Task.Delay(200);
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
            finally
            {
                IsButtonPressed = false;
            }
            return true;
        }

        /// <summary>
        /// Synchronous variant: the action runs only when no press is in progress. The finally
        /// block clears the flag whether or not the action ran, and exceptions are tracked rather
        /// than thrown.
        /// </summary>
        public void EnsureOneButtonPressed(Action action)
        {
            try
            {
                if (!IsButtonPressed)
                {
                    IsButtonPressed = true;
                    action.Invoke();
                    Task.Delay(200);
                }
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
            finally
            {
                IsButtonPressed = false;
            }
        }

        /// <summary>
        /// Guards per key: a second call with the same key returns while the first is still
        /// running, and different keys run independently. Exceptions are tracked and swallowed, and
        /// the key is reset to false in finally. Example: calling twice with the same key before
        /// the first call's action finishes runs the action once.
        /// </summary>
        public async Task EnsureSingleOperationAsync(Func<Task> action, string key)
        {
            if (IsOperating.ContainsKey(key) && IsOperating[key])
            {
                return;
            }

            try
            {
                IsOperating[key] = true;
                await action.Invoke();
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
            finally
            {
                IsOperating[key] = false;
            }
        }

        /// <summary>
        /// Async counterpart: the function starts on the thread the wrapper runs on, not explicitly
        /// on the main thread. InvoiceIdException is checked first and shown as a dedicated alert,
        /// and the local database filter is tested before the web filter. The counter decrement and
        /// the finished hook run after the catch blocks rather than in a finally block.
        /// </summary>
        public virtual void RunInBackground(Func<Task> func, bool shouldPromptWhenNoInternet = false, bool hideLoadingIndicator = false)
        {   
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (!hideLoadingIndicator)
                    {
                        BusyProcessesCount++;
                    }

                    await func.Invoke();
                }
                catch (InvoiceIdException invoiceIdException)
                {
                    PrintingService.PrintDebugInfo(invoiceIdException);
                    Dialog.AlertInvoiceIdException();
                }
                catch (Exception ex) when (ex.IsRecoverableLiteDbRelatedException())
                {
                    PrintingService.PrintDebugInfo(ex);
                    AppCenter.TrackError(ex);
                    await ClearDatabaseAndNavigateBackAsync(ex);
                
                }
                catch (Exception ex) when (ex.IsWebException())
                {
                    PrintingService.PrintDebugInfo(ex);
                    HandleNoInternet(ex, shouldPromptWhenNoInternet);
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex, shouldPromptWhenNoInternet);
                }

                if (!hideLoadingIndicator)
                {
                    BusyProcessesCount--;
                }

                OnBackgroundProcessFinished();
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
        }

        /// <summary>
        /// Runs the action through MvvmCross main-thread dispatch. Failures are routed like the
        /// background runners, except that unclassified errors are only tracked, with no dialog.
        /// </summary>
        public void RunInForeground(Action action, bool shouldPromptWhenNoInternet = false)
        {
            try
            {
                InvokeOnMainThread(action);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                HandleNoInternet(ex, shouldPromptWhenNoInternet);
            }
            catch (Exception ex) when (ex.IsRecoverableLiteDbRelatedException())
            {
                ClearDatabaseAndNavigateBackAsync(ex);
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
        }

        /// <summary>
        /// Awaitable variant of RunInForeground, with the same error routing.
        /// </summary>
        protected async Task RunInForegroundAsync(Action action, bool shouldPromptWhenNoInternet = false)
        {
            try
            {
                await InvokeOnMainThreadAsync(action);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                HandleNoInternet(ex, shouldPromptWhenNoInternet);
            }
            catch (Exception ex) when (ex.IsRecoverableLiteDbRelatedException())
            {
                ClearDatabaseAndNavigateBackAsync(ex);
            }
            catch (Exception ex)
            {
                AppCenter.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows nothing unless shouldPromptWhenNoInternet is true; then offline mode gets a toast
        /// and any other web error gets the no-internet dialog.
        /// </summary>
        private void HandleNoInternet(Exception ex, bool shouldPromptWhenNoInternet)
        {
            if (shouldPromptWhenNoInternet)
            {
                if (ex is OfflineModeException)
                {
                    ShowOfflineModeMessage();
                    return;
                }

                ShowInternetConnectionFailedMessage();
            }
        }

        /// <summary>
        /// Non-Rep builds are handled entirely by the supplier-page variant, which returns true for
        /// them. Rep builds, for which it returns false, get the tracking and confirmation here,
        /// and local data is then cleared without navigating.
        /// </summary>
        private async Task ClearDatabaseAndNavigateBackAsync(Exception ex)
        {
            if (await ClearDatabaseAndNavigateBackToOldSupplierPageAsync(ex))
            {
                return;
            }

            var localDatabaseChangedException = new LocalDatabaseChangedException("Local database changed.", ex);
            AppCenter.TrackError(localDatabaseChangedException);
            AnalyticsServiceUtil.TrackLocalDatabaseChanged(Analytics, localDatabaseChangedException.ToString());

            await Dialog.ConfirmAsync(AppResource.LocalDatabaseChangedMessage);

            MvvmCross.Mvx.IoCProvider.Resolve<IDataClearanceService>().ClearSafeLocalData();
        }

        /// <summary>
        /// The loading dialog is dismissed before the message, since a failing job such as sign-out
        /// may have left it showing.
        /// </summary>
        protected void ShowInternetConnectionFailedMessage()
        {
            Dialog.HideLoading();
            Dialog.ShowNoInternetMessage();
        }

        protected void ShowOfflineModeMessage()
        {
            ShowToast(AppResource.YoureInOfflineMode);
        }

        /// <summary>
        /// Looks up a public property named IsBusy on the runtime type by reflection; if none
        /// exists, nothing happens. A derived class that defines a settable IsBusy has it kept in
        /// step with BusyProcessesCount.
        /// </summary>
        private void UpdateIsBusyPropertyOfInheritingClass()
        {
            var isBusy = BusyProcessesCount > 0;
            GetType().GetProperty("IsBusy")?.SetValue(this, isBusy);
        }

        /// <summary>
        /// Watches one of this view model's own properties; see the overload taking the object to watch.
        /// </summary>
        public IDisposable OnChanged<T>(Expression<Func<T>> property, Action action, bool toRunImmediately = false)
            => OnChanged(this, property, action, toRunImmediately);

        /// <summary>
        /// Subscribing attaches a PropertyChanged handler on obj, and disposing the returned
        /// IDisposable detaches it; with a null obj nothing is attached. Only events whose property
        /// name equals the member in the expression pass, e.g. () =&gt; IsLoading matches
        /// "IsLoading". A body that is not a member access gives a null name, so then only events
        /// raised with a null property name pass. toRunImmediately runs the action once before
        /// subscribing.
        /// </summary>
        public IDisposable OnChanged<T>(INotifyPropertyChanged obj, Expression<Func<T>> property, Action action, bool toRunImmediately = false)
        {
            if (toRunImmediately)
            {
                action.Invoke();
            }

            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev =>
                {
                    if (obj != null)
                    {
                        obj.PropertyChanged += ev;    
                    }
                }, ev =>
                {
                    if (obj != null)
                    {
                        obj.PropertyChanged -= ev;
                    }
                })
                .Where(x => x.EventArgs.PropertyName == GetName(property))
                .Subscribe((_) => { action.Invoke(); });
        }

        /// <summary>
        /// Same filtering, followed by Throttle: the action runs only after no matching change has
        /// arrived for throttleTimeSpan, once per burst. Example: three changes 100 ms apart with a
        /// 500 ms span run the action once, 500 ms after the last change. Throttle delivers on its
        /// own scheduler, not on the thread that raised the event.
        /// </summary>
        public IDisposable OnChanged<T>(INotifyPropertyChanged obj, Expression<Func<T>> property, Action action, TimeSpan throttleTimeSpan,bool toRunImmediately = false)
        {
            if (toRunImmediately)
            {
                action.Invoke();
            }

            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev =>
                {
                    if (obj != null)
                    {
                        obj.PropertyChanged += ev;
                    }
                }, ev =>
                {
                    if (obj != null)
                    {
                        obj.PropertyChanged -= ev;
                    }
                })
                .Where(x => x.EventArgs.PropertyName == GetName(property))
                .Throttle(throttleTimeSpan)
                .Subscribe((_) => { action.Invoke(); });
        }

        /// <summary>
        /// Fires on every CollectionChanged event regardless of its action; disposing the result
        /// detaches the handler, and a null collection attaches nothing.
        /// </summary>
        public IDisposable OnCollectionChanged(INotifyCollectionChanged collection, Action action, bool toRunImmediately = false)
        {
            if (toRunImmediately)
            {
                action.Invoke();
            }

            return Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(ev =>
                {
                    if (collection != null)
                    {
                        collection.CollectionChanged += ev;
                    }
                }, ev =>
                {
                    if (collection != null)
                    {
                        collection.CollectionChanged -= ev;    
                    }
                })
                .Subscribe((_) => { action.Invoke(); });
        }

        /// <summary>
        /// Returns the member name for a body like () =&gt; Prop, and null for any other body
        /// shape, such as a method call or a conversion.
        /// </summary>
        string GetName<T>(Expression<Func<T>> property)
        {
            var expression = property.Body as MemberExpression;
            return expression?.Member.Name;
        }

        #endregion
        #region Event handlers - Page

        public void ShowToast(string message, TimeSpan? dismissTimer = null) => Dialog.ShowToast(message, dismissTimer);

        /// <summary>
        /// Returns true when it consumed the back action by closing a visible popup. On a root
        /// page, with a stack of one entry or fewer, it returns false before looking at the popup.
        /// </summary>
        public virtual bool OnBack()
        {
            if (!CanGoBack)
            {
                return false;
            }

            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: a stack of two entries gives true, and a stack of one gives false.
        /// </summary>
        public bool CanGoBack => IsNavigationStackCountMoreThan(1);

        /// <summary>
        /// A null stack from INavigationStackInfo is treated as empty, giving a count of 0.
        /// </summary>
        bool IsNavigationStackCountMoreThan(int countLimit)
        {
            var navigationStack = NavigationStack.GetNavigationStack() ?? new List<KeyValuePair<string, string>>();
            return navigationStack.Count > countLimit;
        }

        private bool CanClosePage()
        {
            return IsNavigationStackCountMoreThan(1);
        }

        /// <summary>
        /// Runs only when the session already has both a supplier and a user. The check goes
        /// through the cooldown service under a key that includes the supplier subdomain, with 30
        /// passed through to it. It runs with the loading indicator hidden, so the busy count is
        /// untouched.
        /// </summary>
        private void ValidateCurrentUser()
        {
            var curentSupplier = Session?.Supplier;
            var currentUser = Session?.CurrentUser;
            if (curentSupplier == null || currentUser == null)
            {
                return;
            }
           
            RunInBackground(async () =>
            {
                try
                {
                    await MvvmCross.Mvx.IoCProvider.Resolve<ICooldownService>().Run(curentSupplier, $"validate_current_user.{curentSupplier.Subdomain}", async () =>
                    {
                        await ValidateCurrentUserAsync(curentSupplier, currentUser);
                    }, 30);
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }
            },shouldPromptWhenNoInternet: false, hideLoadingIndicator:true);
        }

        /// <summary>
        /// A user is valid when it has at least one role and its status is not "Deleted"; an invalid
        /// user is signed out. A user that could not be read (offline and not stored) is left signed
        /// in.
        /// </summary>
        private async Task ValidateCurrentUserAsync(Supplier currentSupplier, WpUser currentUser)
        {
            var userRepository = MvvmCross.Mvx.IoCProvider.Resolve<IUserRepository>();

            var userId = currentUser.Id;
            var user = await userRepository.FetchAndCacheUserAsync(currentSupplier, userId);

            // A null user also gives a role count of 0 and so fails this test; the null check that
            // follows keeps such a user signed in. Example: a user with two roles and status
            // "Active" returns early, while one with no roles is signed out.
            var roleCount = user?.Roles?.Count ?? 0;
            var isUserValid = roleCount != 0 && user.Status != "Deleted";
            if (isUserValid)
            {
                return;
            }

            if (user == null)
            {
                return;
            }

            Analytics.TrackEvent("Invalid user");

            SignOutAndGoToSignInPage();
        }

        /// <summary>
        /// Shows the loading dialog before the background job starts, then clears local data, signs
        /// out and navigates, in that order. The dialog is hidden on both the success and failure
        /// paths, and failures are handled with the no-internet prompt enabled.
        /// </summary>
        protected void SignOutAndGoToSignInPage()
        {
            Dialog.ShowLoading();

            RunInBackground(async () =>
            {
                try
                {
                    DataClearance.ClearSafeLocalData();
                    await SignOut.SignOut();
                    await Navigation.GoToSignInPageAsync();
                
                    Dialog.HideLoading();
                }
                catch (Exception e)
                {
                    Dialog.HideLoading();
                    await HandleExceptionAsync(e, true);
                }
            });
        }

        protected virtual void SubscribeToEvents()
        {
        }

        /// <summary>
        /// ViewDestroy calls this before its own teardown; empty by default.
        /// </summary>
        protected virtual void UnsubscribeFromEvents()
        {
        }

        #endregion
        #region Events Command

        /// <summary>
        /// Closes the page only when OnBack did not consume the action, for example by closing a
        /// popup, and the stack holds more than one entry.
        /// </summary>
        private async Task GoBackAsync()
        {
            if (!OnBack() && CanClosePage())
            {
                await Navigation.Close(this);
            }
        }

        /// <summary>
        /// IsRefreshing is reset in finally, so a failing reload still clears the indicator; the
        /// exception then reaches RunInBackground, which prompts when there is no internet.
        /// </summary>
        private void ReloadWithRefreshingIndicator()
        {
            RunInBackground(async () =>
            {
                IsRefreshing = true;

                try
                {
                    await ReloadAsync();
                }
                finally
                {
                    IsRefreshing = false;
                }
            }, shouldPromptWhenNoInternet: true);
        }


        /// <summary>
        /// The default only waits 100 ms; the method is virtual so a derived class can supply the
        /// reload work used by ReloadCommand.
        /// </summary>
        public virtual async Task ReloadAsync()
        {
            await Task.Delay(100);
        }


        /// <summary>
        /// Setting the flag from false triggers OnPopupVisibilityChanged through the constructor
        /// subscription.
        /// </summary>
        public virtual void ShowPopup()
        {
            IsPopupVisible = true;
        }

        public virtual void ShowPopupWindow()
        {
            IsPopupWindowVisible = true;
        }

        public virtual void ShowMenu()
        {
            IsMenuVisible = true;
        }

        #endregion
        #region Events
        protected virtual void OnPopupVisibilityChanged(bool isPopupVisible) { }

        protected virtual void OnPopupWindowVisibilityChanged(bool isPopupWindowVisible) { }

        #endregion

        public TaskCompletionSource<object> CloseCompletionSource
        {
            get => _closeCompletionSource;
            set
            {
                if (Equals(CloseCompletionSource, value))
                {
                    return;
                }

                _closeCompletionSource = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A missing level anywhere in the settings chain gives false.
        /// </summary>
        public bool IsEpodQrCodeEnabled                     => Settings?.CloudSettings?.Ordering?.IsEpodQrCodeEnabled ?? false;
        
        public ICommand GoToEpodTermsConditionsCommand      => new Command(async () => await GoToEpodTermsConditionsAsync());

        public string UnreadNotificationsCount
        {
            get => _unreadNotificationsCount;
            protected set
            {
                if (string.Equals(_unreadNotificationsCount, value, StringComparison.Ordinal))
                {
                    return;
                }

                _unreadNotificationsCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unsubscribes first. A pending CloseCompletionSource is cancelled only when the view is
        /// finishing, so awaiters of its task see a cancellation rather than a task that stays
        /// pending after the page is gone.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            UnsubscribeFromEvents();
            if (viewFinishing && CloseCompletionSource != null
                              && !CloseCompletionSource.Task.IsCompleted
                              && !CloseCompletionSource.Task.IsFaulted) {
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }

        #region Button handlers

        /// <summary>
        /// Without a selected customer, the user gets a restriction alert instead of navigation.
        /// </summary>
        protected virtual async Task ShowRewardsHistoryAsync()
        {
            if (Session.SelectedCustomer != null)
            {
                await EnsureSingleNavigationAsync(
                    async () =>
                    {
                        await Navigation.GoToPointHistoryPageAsync();
                    });
            }
            else
            {
                await Dialog.AlertAsync(AppResource.RewardsHistoryRestrictionMessage);
            }
        }

        /// <summary>
        /// Runs the navigation in the background under the single-navigation guard and hides any
        /// loading dialog on both outcomes. A failure is handled synchronously, without the
        /// no-internet prompt.
        /// </summary>
        protected virtual void OpenCouponListPage()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(
                    async () =>
                    {
                        try
                        {

                            await Navigation.GoToCouponListPageAsync();
                            Dialog.HideLoading();
                        }
                        catch (Exception ex)
                        {
                            Dialog.HideLoading();
                            HandleException(ex);
                        }

                    });
            });
            
        }

        protected virtual async Task ShowNotificationListAsync()
        {
            await EnsureSingleNavigationAsync(
                async () =>
                {
                    await Navigation.Navigate<NotificationViewModel>();
                });
        }

        /// <summary>
        /// When terms and conditions are enabled in a direct or white-label build, the terms page
        /// opens with IsNavigatingToEpodQrCodePage set; otherwise the QR page opens directly. This
        /// path requires CloudSettings and its Ordering section to be present.
        /// </summary>
        protected async Task GoToEpodTermsConditionsAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                if (Settings.CloudSettings.Ordering.IsEpodTermsAndConditionsEnabled && AppConfiguration.IsDirectOrWhiteLabel)
                {
                    await Navigation.Navigate<EpodTermsConditionsViewModel, EpodTermsAndConditionsParameter>(new EpodTermsAndConditionsParameter {IsNavigatingToEpodQrCodePage = true});
                    return;
                }

                await Navigation.Navigate<EpodQrViewModel>();
            });
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// False when there is no current user.
        /// </summary>
        protected virtual bool IsCurrentUserHavingSubmissionPermissions()
        {
            return Session.CurrentUser?.Can("create_submissions") ?? false;
        }

        /// <summary>
        /// Calls the fetch service synchronously. A null response is replaced by a default with
        /// conversion rate 1.0, earn balance 1 and tier multiplier 1.0. A thrown exception is
        /// handled with the no-internet prompt and the method returns null, so callers must handle
        /// null.
        /// </summary>
        protected WpPointConfiguration GetPointCongurationFromApi()
        {
            int customerPointBalanceDefaultValue = 1;

            try
            {
                var data = FetchService.GetConsumerPointConguration(CurrentSupplier, Session.SelectedCustomer);

                if (data == null)
                {
                    data = new WpPointConfiguration
                    {
                        ConversionRate = 1.0M,
                        EarnBalanceValue = customerPointBalanceDefaultValue,
                        TierMultiplier = 1.0M
                    };
                }

                return data;

            }
            catch (Exception ex)
            {
                HandleException(ex, true);
                return null;
            }

        }

        /// <summary>
        /// Does nothing without a supplier. Counts above zero are formatted with group separators
        /// for the current culture, e.g. 1234 becomes "1,234" in an English culture, and zero
        /// becomes an empty string. Failures are handled with the no-internet prompt rather than
        /// thrown.
        /// </summary>
        protected virtual void UpdateNotificationBadge()
        {
            try
            {
                var supplier = Session.Supplier;
                if (supplier == null) {
                    return;
                }

                var nRepo = _notificationCenterService;
                var count = nRepo.GetUnreadNotificationsCount(supplier.Subdomain);
                UnreadNotificationsCount = count > 0 ? count.ToString("N0") : string.Empty;
                RaisePropertyChanged(() => UnreadNotificationsCount);
            }
            catch (Exception ex)
            {
                HandleException(ex, true);
            }
        }

        /// <summary>
        /// Returns false for Rep builds and leaves them to the caller. Otherwise it tracks the
        /// error, waits for the user to confirm the message, clears local data and opens the
        /// suppliers page with the navigation stack cleared, then returns true.
        /// </summary>
        private async Task<bool> ClearDatabaseAndNavigateBackToOldSupplierPageAsync(Exception ex)
        {
            if (AppConfiguration.IsRep)
            {
                return false;
            }

            var localDatabaseChangedException = new LocalDatabaseChangedException("Local database changed.", ex);
            AppCenter.TrackError(localDatabaseChangedException);
            AnalyticsServiceUtil.TrackLocalDatabaseChanged(Analytics, localDatabaseChangedException.ToString());

            await Dialog.ConfirmAsync(AppResource.LocalDatabaseChangedMessage);

            MvvmCross.Mvx.IoCProvider.Resolve<IDataClearanceService>().ClearSafeLocalData();

            await Navigation.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack);
            return true;
        }

        /// <summary>
        /// Three outcomes: null for a Rep build while the home-page user of IsLoadingNewHomePage is
        /// signed in; true when a visible popup was closed or the confirmation was started; false
        /// for direct white-label builds. The confirmation runs asynchronously, so true is returned
        /// before the user answers. On confirmation, a Rep build goes to the old supplier page and
        /// any other build closes this page.
        /// </summary>
        protected bool? OnBackToOldSupplierPage()
        {
            var isRep = AppConfiguration.IsRep;
            if (isRep && IsLoadingNewHomePage)
            {
                return null;
            }

            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            if (AppConfiguration.IsDirectWhiteLabel)
            {
                return false;
            }

            RunInForeground(async () =>
            {
                try
                {
                    var result = await Dialog.ConfirmAsync(AppResource.BackToSuppliersMessage, AppResource.Confirm);
                    if (result)
                    {
                        if (isRep)
                        {
                            await Navigation.GoToOldSupplierPageAsync();
                            return;
                        }

                        await Navigation.Close(this);
                    }
                }
                catch (Exception e)
                {
                    HandleExceptionAsync(e, false);
                }
            });

            return true;
        }

        /// <summary>
        /// Skips the check when the view is already visible or the page has disabled it; otherwise
        /// it runs one concurrent login check in the background with the loading indicator shown.
        /// </summary>
        protected void CheckLoginInBackground()
        {
            if (IsViewVisible)
            {
                return;
            }

            if (IsCheckConcurrentLoginDisabled)
            {
                return;
            }

            RunInBackground(async () =>
            {
                await CheckConcurrentLoginAsync();
            });

        }

        /// <summary>
        /// Repeats the check until one returns false, waiting 1,000,000 ms (about 16.7 minutes)
        /// between checks. Any exception ends the loop with false.
        /// </summary>
        private async Task<bool> CheckConcurrentLoginForeverAsync()
        {
            try
            {
                while (true)
                {
                    var lo = await CheckConcurrentLoginAsync();

                    if (!lo)
                    {
                        return false;
                    }

                    await Task.Delay(1000000);
                }
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is no supplier or user, or after signing the user out. Returns
        /// true when the server has no matching user, when the device ids match ignoring case, when
        /// either id is empty, or when the cloud settings allow concurrent logins. Example: local
        /// "abc" and server "ABC" pass, while local "abc" and server "xyz" with concurrent logins
        /// off show the alert and sign out. Exceptions are handled and give false.
        /// </summary>
        private async Task<bool> CheckConcurrentLoginAsync()
        {
            try
            {
                PrintingService.PrintDebugInfo("todo: debug: checking login:" + DateTime.Now.ToString());
                // Reading CurrentSupplier may block to load the B2C supplier in direct B2C builds.
                var currentSupplier = CurrentSupplier;

                if (currentSupplier == null)
                {
                    return false;
                }

                PrintingService.PrintDebugInfo($"todo: debug: if (currentUser == null)");
                var currentUser = Session.CurrentUser;
                if (currentUser == null)
                {
                    return false;
                };

                var currentUserId = currentUser.Id;
                var currentUserEmail = currentUser.Email;

                var deviceId = DeviceService.GetId();

                PrintingService.PrintDebugInfo($"todo: debug: CheckConcurrentLoginAsync(): currentUserId;[{currentUserId}], currentUserEmail:[{currentUserEmail}], deviceId:[{deviceId}]");
                
                Settings.IsCloudVersion2(Settings.CloudSettings);

                var curtomerUser = await FetchService.GetUserAsync(currentSupplier, currentUserEmail, false);

                if (curtomerUser == null)
                {
                    return true;
                }
                // A null server device id becomes an empty string, which the test below treats as
                // allowed.
                var deviceIdFromApi = curtomerUser.DeviceId ?? "";


                PrintingService.PrintDebugInfo($"todo: debug: CheckConcurrentLoginAsync(): currentUserId;[{currentUserId}], currentUserEmail:[{currentUserEmail}] deviceId:[{deviceId}], deviceIdFromApi:[{deviceIdFromApi}]");
                
                var canLogin = deviceId.Equals(deviceIdFromApi,StringComparison.OrdinalIgnoreCase) 
                                   || string.IsNullOrEmpty(deviceId) 
                                   || string.IsNullOrEmpty(deviceIdFromApi);

                if (canLogin)
                {
                    return true;
                }

                if (Settings?.CloudSettings?.SettingsSite?.EnableConcurrentLogins ?? false)
                {
                    return true;
                }

                var message = string.Format(AppResource.ConcurrentLoginDetected);
                    
                 await Dialog.AlertAsync(message);
                 SignOutAndGoToSignInPage();

                 return false;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
                return false;
            }
        }
        #endregion Private Methods

        /// <summary>
        /// Resolved from the container on first access and cached for the life of this view model.
        /// </summary>
        protected IFetchService FetchService
        {
            get
            {
                if (_fetchService == null)
                {
                    _fetchService = MvvmCross.Mvx.IoCProvider.Resolve<IFetchService>();
                }

                return _fetchService;
            }
        }

        /// <summary>
        /// True only when the signed-in user's email, trimmed, equals a fixed address ignoring
        /// case; OnBackToOldSupplierPage checks it for Rep builds.
        /// </summary>
        public bool IsLoadingNewHomePage
        {
            get
            {
                var user = Session?.CurrentUser;
                if (user == null)
                {
                    return false;
                }

                return (user.Email ?? "").Trim().Equals("demo+homepage@example.com", StringComparison.OrdinalIgnoreCase);
            }
        }
        
        /// <summary>
        /// Virtual, so a derived class can change the B2C decision; IsB2B and the supplier loading
        /// in CurrentSupplier both follow whatever it returns.
        /// </summary>
        public virtual bool IsDirectB2C => AppConfiguration.IsDirectB2C;

        public bool IsB2B => !IsDirectB2C;

        /// <summary>
        /// Lazily resolved and cached like FetchService; supplies the local device id for the
        /// concurrent login check.
        /// </summary>
        IDeviceService DeviceService
        {
            get
            {
                if (_deviceService == null)
                {
                    _deviceService = MvvmCross.Mvx.IoCProvider.Resolve<IDeviceService>();
                }

                return _deviceService;
            }
        }

        /// <summary>
        /// Static and settable, so one requestor is shared by every view model, and setting it
        /// replaces any earlier one.
        /// </summary>
        public static IBluetoothPermissionRequestor BluetoothRequestor { get; set; }

        /// <summary>
        /// True unless a derived class overrides it.
        /// </summary>
        public virtual bool IsPushNotificationVisible
        {
            get { return true; }
        }
    }
}
