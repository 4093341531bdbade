/*
 * Drives the root screen after sign-in. Initialize resolves the session supplier for direct and
 * white-label builds, sets the page visibility flags from the user's permissions, the cloud
 * settings and the app configuration, and then starts InitializeAppsAsync in the background; a
 * direct build with no supplier is signed out and sent to sign-in instead. ViewAppeared runs the
 * first-time data load, whose progress arrives by MessagingCenter and feeds
 * InitialLoadingProgress, then handles a pending push notification and listens for popup messages.
 * CreatePopupModel keeps at most one popup in PopupModels. OnBack first tries the
 * return-to-suppliers path, then closes a popup or goes to the home page.
 */
using Acr.UserDialogs;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class RootViewModel : BaseViewModel<RootViewModelParameter>
    {
        public RootViewModel(IInitializerService initializer,
           ISupplierRepository supplier, ISignOutService signOut, ISignInFlowService signInFlowService, IPopupService popupService)
        {
            _initializer = initializer;
            _supplier = supplier;
            _signOut = signOut;
            _signInFlowService = signInFlowService;
            _popupService = popupService;
        }

        #region - Properties -


        /// <summary>
        /// Title is an override with only a getter, so EditableTitle holds the value and its setter
        /// raises change notifications for both names.
        /// </summary>
        public override string Title => EditableTitle;

        public string EditableTitle
        {
            get => _editableTitle;
            set
            {
                // The static string.Equals accepts nulls, so setting null over null, or the same
                // text again, raises no notification.
                if (string.Equals(_editableTitle, value))
                    return;

                _editableTitle = value;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(EditableTitle));
            }
        }

        public string UnreadNotificationsCount
        {
            get => _unreadNotificationsCount;
            set
            {
                if (string.Equals(_unreadNotificationsCount, value))
                    return;

                _unreadNotificationsCount = value;
                RaisePropertyChanged(nameof(UnreadNotificationsCount));
            }
        }

        public bool CanViewMangoCreditPage
        {
            get => _canViewMangoCreditPage;
            set
            {
                if (_canViewMangoCreditPage == value)
                    return;

                _canViewMangoCreditPage = value;
                RaisePropertyChanged(nameof(CanViewMangoCreditPage));
            }
        }

        public bool CanViewPaymentPage
        {
            get => _canViewPaymentPage;
            set
            {
                if (_canViewPaymentPage == value)
                    return;

                _canViewPaymentPage = value;
                RaisePropertyChanged(nameof(CanViewPaymentPage));
            }
        }

        public bool CanViewToDoPage
        {
            get => _canViewToDoPage;
            set
            {
                if (_canViewToDoPage == value)
                    return;

                _canViewToDoPage = value;
                RaisePropertyChanged(nameof(CanViewToDoPage));
            }
        }

        public bool CanViewPerformTaskPage
        {
            get => _canViewPerformTaskPage;
            set
            {
                if (_canViewPerformTaskPage == value)
                    return;

                _canViewPerformTaskPage = value;
                RaisePropertyChanged(nameof(CanViewPerformTaskPage));
            }
        }

        public bool CanViewCustomersTab
        {
            get => _canViewCustomersTab;
            set
            {
                if (_canViewCustomersTab == value)
                    return;

                _canViewCustomersTab = value;
                RaisePropertyChanged(nameof(CanViewCustomersTab));
            }
        }

        public bool HasDocumentViewGroups
        {
            get => _hasDocumentViewGroups;
            set
            {
                if (_hasDocumentViewGroups == value)
                    return;

                _hasDocumentViewGroups = value;
                RaisePropertyChanged(nameof(HasDocumentViewGroups));
            }
        }

        public bool IsDirect
        {
            get => _isDirect;
            set
            {
                if (_isDirect == value)
                    return;

                _isDirect = value;
                RaisePropertyChanged(nameof(IsDirect));
            }
        }

        public bool IsInventory
        {
            get => _isInventory;
            set
            {
                if (_isInventory == value)
                    return;

                _isInventory = value;
                // CanCreateStockItemAssembly returns false whenever IsInventory is false, so
                // bindings to it must be told to re-read it as well.
                RaisePropertyChanged(nameof(CanCreateStockItemAssembly));
                RaisePropertyChanged(nameof(IsInventory));
            }
        }

        public bool IsRep
        {
            get => _isRep;
            set
            {
                if (_isRep == value)
                    return;

                _isRep = value;
                RaisePropertyChanged(nameof(IsRep));
            }
        }

        public bool IsDrive
        {
            get => _isDrive;
            set
            {
                if (_isDrive == value)
                    return;

                _isDrive = value;
                RaisePropertyChanged(nameof(IsDrive));
            }
        }

        /// <summary>
        /// This is false when the view model was opened without a parameter.
        /// </summary>
        public bool IsFromNotification => InitialParameter?.IsFromNotification ?? false;

        public bool IsNotificationShown
        {
            get => _isNotificationShown;
            set
            {
                if (_isNotificationShown == value)
                    return;

                _isNotificationShown = value;
                RaisePropertyChanged(nameof(IsNotificationShown));
            }
        }

        public ObservableCollection<PopupModel> PopupModels
        {
            get => _popupModels;
            set
            {
                // The object.Equals overload also handles nulls; assigning the same collection
                // instance again raises nothing.
                if (Equals(PopupModels, value))
                    return;

                _popupModels = value;
                RaisePropertyChanged(nameof(PopupModels));
            }
        }

        public bool IsUpdatePromptVisible
        {
            get => _isUpdatePromptVisible;
            set
            {
                if (_isUpdatePromptVisible == value)
                    return;

                _isUpdatePromptVisible = value;
                RaisePropertyChanged(nameof(IsUpdatePromptVisible));
            }
        }

        public float InitialLoadingProgress
        {
            get => _initialLoadingProgress;
            set
            {
                // This is an exact float comparison, so any change in progress, however small,
                // raises both notifications.
                if (_initialLoadingProgress == value)
                    return;

                _initialLoadingProgress = value;
                RaisePropertyChanged(nameof(InitialLoadingProgressPercentage));
                RaisePropertyChanged(nameof(InitialLoadingProgress));
            }
        }

        /// <summary>
        /// A percent sign is appended to the raw value with no scaling or rounding: 42.5 shows as
        /// "42.5%", and 0.425 shows as "0.425%".
        /// </summary>
        public string InitialLoadingProgressPercentage => $"{InitialLoadingProgress}%";

        public bool CanCreateStockItemAssembly
        {
            get
            {
                if (!IsInventory)
                    return false;

                // With no signed-in user this is false, even in an inventory build.
                return Session.CurrentUser?.Can("create_stock_item_assemblies") ?? false;
            }
        }
        #endregion

        #region - Public -

        public async override Task Initialize()
        {
            try
            {
                var wpUser = Session.CurrentUser;
                IsRep = AppConfiguration.IsRep;

                bool canViewPayment = wpUser?.Can("read_payment_calculator") ?? false;
                // The customers tab is shown to every rep, and to other users only when the
                // permission service allows them to create consumers.
                CanViewCustomersTab = IsRep || PermissionService.CanCreateConsumersInBoDirect(Session.CurrentUser ,AppConfiguration);

                wpUser?.Can("create_stock_counts_and_sales_orders");

                bool isDirectWhiteLabel = AppConfiguration.IsDirectWhiteLabel;
                // Supplier lookup runs only for direct builds (white-label or B2C) that have no
                // current supplier yet.
                bool isDirect = isDirectWhiteLabel || IsDirectB2C;

                if (isDirect && CurrentSupplier == null)
                {
                    Supplier supplier = null;

                    if (isDirectWhiteLabel)
                    {
                        // A white-label build looks up its supplier by a fixed subdomain literal.
                        // A B2C build first fetches its subdomain asynchronously.
                        supplier = _supplier.GetDirectWhiteLabelSupplier("sampletradingco", true);
                    }
                    else if (IsDirectB2C)
                    {
                        var subDomain = await WhiteLabelConstants.GetNorroVoSubdomainAsync();
                        supplier = _supplier.GetDirectWhiteLabelSupplier(subDomain);
                    }

                    // When no supplier is found, sign-out and navigation run in the background,
                    // and the early return skips the flag setup, InitializeAppsAsync and the
                    // SyncData popup below.
                    if (supplier == null)
                    {
                        RunInBackground(async () =>
                        {
                            await InitializeDirectWhiteLabelAsync();
                        });
                        return;
                    }
                    else
                        Session.SetCurrentSupplier(supplier);
                }

                // If Settings or any link in these chains is null, the matching flags become
                // false.
                var cloudSettings = Settings?.CloudSettings;
                CanViewMangoCreditPage = cloudSettings?.SettingsPayment?.EnableMangoCreditPayment ?? false;
                // The payment page needs both the delayed-payment setting and the
                // read_payment_calculator permission computed above.
                CanViewPaymentPage = (cloudSettings?.SettingsPayment?.EnableDelayedPayment ?? false) && canViewPayment ;
                HasDocumentViewGroups = cloudSettings?.Ordering?.DocumentViewConfiguration?.DocumentViewGroups?.Any() ?? false;
                CanViewToDoPage = cloudSettings?.SettingsJourneyPlan?.EnableJourneyPlan ?? false;
                CanViewPerformTaskPage = GetCanViewPerformTaskPage();
                IsDirect = AppConfiguration.IsDirectOrWhiteLabel;
                IsInventory = AppConfiguration.IsInventory;
                IsDrive = AppConfiguration.IsDrive;
                // Initialize does not wait for this work, so the flags above are already set while
                // the supplier context is still being prepared.
                RunInBackground(async () =>
                {
                    await InitializeAppsAsync();
                });
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }

            // This runs after a normal pass and also after a handled exception. It shows the
            // SyncData popup with an empty title and message and the default "No"/"Yes" buttons.
            CreatePopupModel(PopupTemplate.SyncData);
        }

        /// <summary>
        /// Reps always get the task page. Direct and white-label users need one of three create
        /// permissions, and for them a null CurrentUser gets no access.
        /// </summary>
        private bool GetCanViewPerformTaskPage()
        {
            if (AppConfiguration.IsRep)
                return true;

            if (AppConfiguration.IsDirectOrWhiteLabel)
            {
                // Any one of the three permissions grants access, and the checks stop at the first
                // one that succeeds.
                if ((Session.CurrentUser?.Can("create_stock_counts_and_sales_orders") ?? false)
                || (Session.CurrentUser?.Can("create_credit_notes") ?? false)
                || (Session.CurrentUser?.Can("create_consumer_sales_orders") ?? false))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The supplier context is prepared here only once the first-time load is done. On a first
        /// load, the background task in ViewAppeared does that work through
        /// InitialLoadingProgressAsync. A null supplier returns before the analytics event, so the
        /// event is tracked only when a supplier exists or on a first load.
        /// </summary>
        private async Task InitializeAppsAsync()
        {
            try
            {
                if (!Session.IsFirstTimeLoad)
                {
                    var isDirectB2C = IsDirectB2C;
                    var supplier = CurrentSupplier;

                    if (supplier == null)
                        return;

                    if (isDirectB2C)
                    {
                        Session.SetCurrentSupplier(supplier);

                        var phone = Session.SignInPhone;

                        // A B2C session that has lost its user signs in again with the stored
                        // phone and an empty second argument. The registered user becomes current
                        // only when the result reports a correct verification code. Otherwise the
                        // code goes on with no user.
                        if (Session.CurrentUser == null)
                        {
                            var signInResult = await _signInFlowService.SignInAsync(phone, string.Empty);
                            if (signInResult.IsCorrectVerificationCode)
                            {
                                var wpUser = Session.RegisteredUser;

                                Session.SetCurrentUser(wpUser);
                            }
                        }
                    }

                    // After the supplier context is ready, every property is re-raised so that
                    // bindings pick up the data loaded for that supplier.
                    await _initializer.InitializePostSupplierContextAsync(supplier);

                    await RaiseAllPropertiesChanged();
                }

                AnalyticsServiceUtil.TrackEvent(Analytics, ViewSupplierKey);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
        }

        /// <summary>
        /// This signs the user out and opens the sign-in page. Initialize uses it when a direct
        /// build finds no supplier.
        /// </summary>
        private async Task InitializeDirectWhiteLabelAsync()
        {
            try
            {
                await _signOut.SignOut();
                await Navigation.GoToSignInPageAsync();
            }
            catch (Exception ex)
            {
                HandleExceptionAsync(ex);
            }
        }
        #endregion

        #region - Protected -

        protected override void SubscribeToEvents()
        {
            // Progress messages from download tasks update InitialLoadingProgress. This
            // subscription exists only while the first-time load in ViewAppeared is running.
            MessagingCenter.Subscribe<object, DownloadTask>(this, "DownloadTaskUpdateProgression", (sender, receivedTask) =>
            {
                InitialLoadingProgress = receivedTask.Progress;
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, DownloadTask>(this, "DownloadTaskUpdateProgression");
        }
        #endregion

        #region - Overrides -
        /// <summary>
        /// This is an async void override, so the try/catch is the only place where its exceptions
        /// are handled.
        /// </summary>
        public async override void ViewAppeared()
        {
            try
            {
                base.ViewAppeared();

                // The first-time load runs only for builds that are not B2C and only once a
                // supplier is set; B2C sessions load their data through InitializeAppsAsync.
                if (Session.IsFirstTimeLoad && CurrentSupplier != null && !IsDirectB2C)
                {
                    // The load runs in the background, so the notification and popup handling
                    // below continue at once. The first-load flag is cleared only after a
                    // successful load. On failure the prompt is hidden and the flag stays set, so
                    // the next appearance tries again. The progress subscription is removed in
                    // both cases.
                    RunInBackground(async () =>
                    {
                        try
                        {
                            SubscribeToEvents();
                            IsUpdatePromptVisible = true;
                            await _initializer.InitialLoadingProgressAsync(CurrentSupplier);
                            await RaiseAllPropertiesChanged();
                            Session.SetIsFirstTimeLoad(false);
                        }
                        catch
                        {
                            IsUpdatePromptVisible = false;
                        }

                        UnsubscribeFromEvents();
                    });
                }

                // Once the notification page has been shown, later appearances return here and
                // skip SubscribeToPopupEvents.
                if (IsNotificationShown)
                    return;

                if (IsFromNotification)
                {
                    // IsNotificationShown is set only after the navigation completes. If
                    // navigation throws, the flag stays false and the next appearance tries again.
                    await Navigation.NavigateToPushNotificationPageAsync();
                    IsNotificationShown = true;
                }

                SubscribeToPopupEvents();


            }
            catch (Exception ex)
            {
                HandleExceptionAsync(ex);
            }
        }

        public void SetIsFirstTimeLoadFalse()
        {
            Session.SetIsFirstTimeLoad(false);
        }

        public override bool OnBack()
        {
            // The result of the supplier-page check is returned as is unless it is null. It is
            // null only for direct B2C, or for reps while IsLoadingNewHomePage is set, and only
            // then does the code below run.
            var backToOldSupplier = OnBackToOldSupplierPage();
            if (backToOldSupplier != null)
                return backToOldSupplier.Value;

            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            if (AppConfiguration.IsDirectWhiteLabel == false)
            {
                // Navigation is started in the foreground and true is returned at once, before it
                // finishes; errors from it are only printed.
                RunInForeground(async () =>
                {
                    try
                    {
                        if (IsDirectB2C)
                        {
                            await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
                        }
                        else
                        {
                            await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
                        }
                    }
                    catch (Exception ex)
                    {
                        PrintingService.PrintDebugInfo(ex);
                    }
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// A single popup is kept. With an empty collection a new model is added. If the current
        /// model has the same template, its texts are updated in place. A different template
        /// replaces it. For example, after the SyncData popup, a CreatePopup message with another
        /// template clears SyncData and shows the new popup.
        /// </summary>
        public void CreatePopupModel(PopupTemplate popupTemplate, string title = "", string message = "", string cancel = "No", string accept = "Yes")
        {
            if (PopupModels.Count == 0)
            {
                PopupModels.Clear();
                PopupModels.Add(new PopupModel(_popupService) { PopupTemplate = popupTemplate, Title = title, Message = message, Cancel = cancel, Accept = accept });
            }
            else
            {
                int index = 0;
                if (PopupModels[index].PopupTemplate == popupTemplate)
                {
                    PopupModels[index].Title = title;
                    PopupModels[index].Message = message;
                    PopupModels[index].Cancel = cancel;
                    PopupModels[index].Accept = accept;
                }
                else
                {
                    PopupModels.Clear();
                    PopupModels.Add(new PopupModel(_popupService) { PopupTemplate = popupTemplate, Title = title, Message = message, Cancel = cancel, Accept = accept });
                }
            }
        }

        public void DestroyPopupModel()
        {
            PopupModels.Clear();
        }

        public void SubscribeToPopupEvents()
        {
            // Other code opens and closes the root popup by sending these messages. The payload of
            // DestroyPopup is ignored.
            MessagingCenter.Subscribe<object, PopupModel>(this, "CreatePopup", (sender, popupModel) =>
            {
                CreatePopupModel(popupModel.PopupTemplate, popupModel.Title, popupModel.Message, popupModel.Cancel, popupModel.Accept);
            });

            MessagingCenter.Subscribe<object, PopupModel>(this, "DestroyPopup", (sender, popupModel) =>
            {
                DestroyPopupModel();
            });
        }

        public void UnsubscribeFromPopupEvents()
        {
            MessagingCenter.Unsubscribe<object, PopupModel>(this, "CreatePopup");
            MessagingCenter.Unsubscribe<object, PopupModel>(this, "DestroyPopup");
        }
        #endregion

        #region - Private -

        /// <summary>
        /// Returns null to let OnBack continue and true when the back press is handled here. For
        /// builds that are not white-label, a confirmation dialog is shown: reps go to the old
        /// supplier page and other users close this view model. True is returned before the user
        /// answers.
        /// </summary>
        private bool? OnBackToOldSupplierPage()
        {
            if (IsDirectB2C)
                return null;

            // This local reads the rep flag from the configuration and hides the IsRep property
            // set during Initialize.
            var IsRep = AppConfiguration.IsRep;

            if (IsRep && IsLoadingNewHomePage)
                return null;

            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            if (AppConfiguration.IsDirectWhiteLabel == false)
            {
                RunInForeground(async () =>
                {
                    try
                    {
                        if (await Dialog.ConfirmAsync(AppResource.BackToSuppliersMessage, AppResource.Confirm))
                        {
                            if (IsRep)
                            {
                                await Navigation.GoToOldSupplierPageAsync();
                            }
                            else
                            {
                                await Navigation.Close(this);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleExceptionAsync(ex);
                    }
                });

                return true;
            }

            return false;
        }
        #endregion
        #region - Constants -

        /// <summary>
        /// Name of the analytics event that InitializeAppsAsync tracks.
        /// </summary>
        public const string ViewSupplierKey = "View supplier";

        #endregion

        #region - Dependency -

        private readonly IInitializerService _initializer;
        private readonly ISupplierRepository _supplier;
        private readonly ISignOutService _signOut;
        private readonly IPopupService _popupService;
        private readonly ISignInFlowService _signInFlowService;

        #endregion
        #region - Fields -
        private string _editableTitle;

        private string _unreadNotificationsCount;

        private bool _canViewMangoCreditPage;

        private bool _canViewPaymentPage;

        private bool _canViewToDoPage;

        private bool _canViewPerformTaskPage;

        private bool _canViewCustomersTab;

        private bool _hasDocumentViewGroups;

        private bool _isDirect;
        private bool _isInventory;
        private bool _isRep;
        private bool _isDrive;
        private bool _isNotificationShown;
        /// <summary>
        /// The collection is created up front, so CreatePopupModel can read Count without a null
        /// check; the public setter can still replace it.
        /// </summary>
        private ObservableCollection<PopupModel> _popupModels = new ObservableCollection<PopupModel>();
        private bool _isUpdatePromptVisible;
        /// <summary>
        /// Holds the raw progress value taken from DownloadTask messages during the first-time
        /// load.
        /// </summary>
        private float _initialLoadingProgress;

        #endregion
    }
}
