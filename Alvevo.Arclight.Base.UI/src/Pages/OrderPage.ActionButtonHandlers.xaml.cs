/*
 * Lays out the order page and keeps it in step with its OrderViewModel. The constructor splits the
 * category area and the cart column from the display width on tablets. It then attaches view-model
 * events and message-bus listeners that scroll the order list and resize column 0. OnAppearing and
 * OnDisappearing attach and detach the tablet-mode and store-change handlers, removing each one
 * before adding it so it is attached only once. In the HuddlePos flow, changes to the notice
 * option open or close the main page's master panel and clear the notice text.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Configurations;
using Alvevo.Arclight.Base.Core.Converters;
using Alvevo.Arclight.Base.Core.EventArgs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Item;
using Alvevo.Arclight.Base.Core.Models.Menu;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Print;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Configurations;
using Alvevo.Arclight.Base.UI.Converters;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Pages.Order.Templates;
using FFImageLoading.Forms;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Syncfusion.ListView.XForms;
using Syncfusion.SfComboBox.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
        private ComboBoxSelectionChangedEventArgs _previousComboBoxSelectionChangedEvent;
        private string _previousModifierText = "";

        private Action _onRightClick;

        /// <summary>
        /// Layout is computed once, from the display width less 48 units of margin. For example, a
        /// 1248-wide display gives a pageWidth of 1200. The cart request is then 400 when the order
        /// menu defaults to closed, or 480 otherwise. Column 0's star weight is the cart request
        /// less one minimum item width and two spacings, floored at one minimum item width, divided
        /// by pageWidth. On phones column 0 keeps a weight of 1.
        /// </summary>
        public OrderPage()
        {
            InitializeComponent();
            TabletMode.OnChanging += TabletMode_OnChanging;
            GridLength categoryGridWidth = new GridLength(1, GridUnitType.Star);

            if (AppSetting.Instance.Tablet)
            {
                var pageWidth = DeviceDisplay.MainDisplayInfo.Width - 48;
                if (CellOrderVisibility.Visible &&
                    AppSetting.Instance.StoreInformation.GlobalAppConfiguration.AppSettings.DefaultOrderMenuClose)
                {
                    // With the order cell visible and the menu closed by default, all three action
                    // buttons are hidden, and the narrower one-third cart width is used.
                    BaseActionButton.IsVisible = RightActionButton.IsVisible = LeftActionButton.IsVisible = false;
                    OrderWrapper.WidthRequest = pageWidth / 3;
                    double itemWidth = Math.Max(OrderWrapper.WidthRequest -
                        (CategoryItemSize.MinItemPortraitWidth + 2 *
                            CategoryItemSize.ItemCartPortraitSpacing),
                        CategoryItemSize.MinItemPortraitWidth);
                    categoryGridWidth = new GridLength(itemWidth / pageWidth, GridUnitType.Star);
                }
                else
                {
                    OrderWrapper.WidthRequest = pageWidth / 2.5;
                    double itemWidth = Math.Max(OrderWrapper.WidthRequest -
                        (CategoryItemSize.MinItemPortraitWidth + 2 *
                            CategoryItemSize.ItemCartPortraitSpacing),
                        CategoryItemSize.MinItemPortraitWidth);
                    categoryGridWidth = new GridLength(itemWidth / pageWidth, GridUnitType.Star);
                }
            }
            else
            {
                categoryGridWidth = new GridLength(1, GridUnitType.Star);
            }


            // Clearing first replaces any columns declared in XAML. Exactly two remain: the
            // category column and an Auto column sized to its content.
            CategoryItemGrid.ColumnDefinitions.Clear();
            CategoryItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = categoryGridWidth });
            CategoryItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // These subscriptions are made only if BindingContext is already an OrderViewModel
            // while the constructor runs. Otherwise none of the handlers below are attached.
            if (BindingContext is OrderViewModel viewModel)
            {
                // Scroll requests may arrive from any thread, so they are moved to the UI
                // scheduler before the list is touched. The subscription ends when
                // ViewModelTrashCan is disposed.
                viewModel.RxUiMessageBus.Listen<NotifyRequestScrollBottomEventArgs>()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe((_) => ScrollToBottom())
                    .DisposeWith(ViewModelTrashCan);

                viewModel.PopupWindowService.IsPopupWindowOpenedChanged += PopupWindowService_IsPopupWindowOpenedChanged;

                viewModel.DeviceOrderingVm.IsNoticeOptionStackLayoutVisibleChanged += IsNoticeOptionStackLayoutVisibleChanged;
            }

            if (BindingContext is OrderViewModel orderViewModel)
            {
                // Scroll requests from the order area arrive as a plain event, separate from the
                // message-bus path above, and both lead to the same ScrollToBottom.
                orderViewModel.OrderAreaVm.ScrollToBottom += ScrollToBottom;
            }
        }

        /// <summary>
        /// Builds one horizontal row per tax entry. The name expands from the left and the price
        /// sits at the right. Bindings are by property name, so they resolve against each item's
        /// TaxItemViewModel. If the LabelSecondary style is not found, Style is null and the labels
        /// keep their defaults.
        /// </summary>
        private DataTemplate CreateTaxSummaryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var taxNameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    AutomationId = "textTaxSummaryTaxClassName",
                    Style = FindStyle("LabelSecondary")
                };
                taxNameLabel.SetBinding(Label.TextProperty, nameof(TaxItemViewModel.TaxName));

                var taxPriceLabel = new PriceLabel
                {
                    AutomationId = "textTaxSummaryTaxPrice",
                    HorizontalOptions = LayoutOptions.End,
                    Style = FindStyle("LabelSecondary")
                };
                taxPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(TaxItemViewModel.CurrencySymbol));
                taxPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(TaxItemViewModel.SumOfTaxes));

                return new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { taxNameLabel, taxPriceLabel }
                };
            });
        }

        /// <summary>
        /// Page resources take precedence over application resources. A key that exists but holds
        /// something other than a Style is treated as missing, and null is returned when neither
        /// dictionary has a matching Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Style style)
            {
                return style;
            }

            if (Application.Current?.Resources != null &&
                Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is Style appStyle)
            {
                return appStyle;
            }

            return null;
        }

        private void PopupWindowService_IsPopupWindowOpenedChanged(object sender, bool e)
        {
            if (!e)
            {
                switch (AppSetting.Instance.StoreInformation.GlobalAppConfiguration.AssetsSettings.PosFlow)
                {
                    case PosFlow.Default:
                        break;
                    case PosFlow.HuddlePos:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Acts only in the HuddlePos flow, and only when the main page is a MasterDetailPage.
        /// </summary>
        private void IsNoticeOptionStackLayoutVisibleChanged(object sender,
            Core.EventArgs.Boolean.TrueOrFalseEventArgs e)
        {
            switch (AppSetting.Instance.StoreInformation.GlobalAppConfiguration!.AssetsSettings.PosFlow)
            {
                case PosFlow.Default:
                    break;
                case PosFlow.HuddlePos:
                {
                    if (e != null && Application.Current?.MainPage is MasterDetailPage masterdetailpage)
                    {
                        if (e.Enable)
                        {
                            var width = Math.Max(masterdetailpage.Width - 60, 0.6 * masterdetailpage.Width);
                            // Removing the handler before adding it keeps it attached once, even
                            // when the notice is enabled several times in a row.
                            masterdetailpage.IsPresentedChanged -= PopupWindow_PopupWindowRequestClose;
                            masterdetailpage.IsPresentedChanged += PopupWindow_PopupWindowRequestClose;
                            // The behavior is set to Popover around the IsPresented change and
                            // then restored to SplitOnPortrait.
                            masterdetailpage.MasterBehavior = MasterBehavior.Popover;
                            masterdetailpage.IsPresented = true;
                            masterdetailpage.MasterBehavior = MasterBehavior.SplitOnPortrait;
                            // For the side-bar master, the category badge is refreshed and the
                            // master is then closed again with the same
                            // Popover-then-SplitOnPortrait sequence.
                            if (masterdetailpage.Master is SideBarPageView)
                            {
                                ((masterdetailpage.Master as SideBarPageView)!.BindingContext as SideBarViewModel)?
                                    .UpdatCategoryHummingBadge();

                                masterdetailpage.MasterBehavior = MasterBehavior.Popover;
                                masterdetailpage.IsPresented = false;
                                masterdetailpage.MasterBehavior = MasterBehavior.SplitOnPortrait;
                            }
                        }
                        else
                        {
                            // Disabling needs the OrderViewModel at the root of the detail
                            // NavigationPage. If the detail is not a NavigationPage, nothing is
                            // reset. Otherwise the notice text is cleared, the close handler is
                            // detached, and the master behavior ends at Default.
                            if ((masterdetailpage.Detail as NavigationPage)?.RootPage.BindingContext is OrderViewModel orderViewModel)
                            {
                                orderViewModel.DeviceOrderingVm.NoticeText = "";

                                masterdetailpage.IsPresentedChanged -= PopupWindow_PopupWindowRequestClose;
                                masterdetailpage.MasterBehavior = MasterBehavior.Popover;
                                masterdetailpage.MasterBehavior = MasterBehavior.Default;
                            }
                        }
                    }

                    break;
                }
                default:
                    break;
            }
        }

        private void PopupWindow_PopupWindowRequestClose(object sender, EventArgs e)
        {
            switch (AppSetting.Instance.StoreInformation.GlobalAppConfiguration!.AssetsSettings.PosFlow)
            {
                case PosFlow.HuddlePos:
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Each handler is removed before it is added, so repeated appearances, and the
        /// subscription already made in the constructor, never leave duplicates.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            LeftActionButton.Clicked -= LeftActionButton_Clicked;
            LeftActionButton.Clicked += LeftActionButton_Clicked;
            TabletMode.OnChanging -= TabletMode_OnChanging;
            TabletMode.OnChanging += TabletMode_OnChanging;

            if (BindingContext is OrderViewModel viewModelOuter)
            {
                viewModelOuter.StoreChanging -= OrderViewModelOuter_StoreChanging;
                viewModelOuter.StoreChanging += OrderViewModelOuter_StoreChanging;

                // Listener is replaced on every appearance. After each order action result, column
                // 0 returns to a weight of 1 star, which undoes any absolute width set by
                // TabletMode_OnChanging, and then RepositionSignalRAfterActionComplete runs.
                Listener = viewModelOuter.RxUiMessageBus.Listen<NotifyOrderActionResultEventArgs>().Subscribe(_ =>
                {
                    // The guard avoids indexing when the grid has fewer than two columns.
                    if (CategoryItemGrid.ColumnDefinitions.Count > 1)
                    {
                        CategoryItemGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    }

                    RepositionSignalRAfterActionComplete();
                });
            }
        }

        /// <summary>
        /// The handler unsubscribes itself first, so each store change pops the page at most once.
        /// It pops through the parent NavigationPage when there is one, otherwise through the
        /// page's own Navigation.
        /// </summary>
        private void OrderViewModelOuter_StoreChanging()
        {
            if (BindingContext is OrderViewModel viewModelOuter)
            {
                viewModelOuter.StoreChanging -= OrderViewModelOuter_StoreChanging;
            }

            if (Parent is NavigationPage navigationPage)
            {
                navigationPage.PopAsync();
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This event is subscribed again in OnAppearing and removed on every disappearance, so
            // tablet-mode changes are received only while the page is shown.
            TabletMode.OnChanging -= TabletMode_OnChanging;
        }

        /// <summary>
        /// Opens the order action dropdown popup. This is the body of a partial method, so it only
        /// runs if the method is also declared in the other part of the class.
        /// </summary>
        partial void ActionButton_Clicked(object sender, EventArgs e)
        {
            orderActionDropdownPopupWindowView.Open();
        }

        private void LeftActionButton_Clicked(object sender, EventArgs e)
        {
            // The left button always calls the shared order action with false.
            OrderActionButtonClickedAction(false);
        }

        /// <summary>
        /// Returns false in one case only. That case needs value true on a tablet with the menu
        /// closed by default, at least one grid column, and a measured free width exactly equal to
        /// the display width less the cart request and 48. Every other path returns true.
        /// </summary>
        private Boolean TabletMode_OnChanging(bool value)
        {
            if (value && AppSetting.Instance.Tablet &&
                AppSetting.Instance.StoreInformation.GlobalAppConfiguration.AppSettings.DefaultOrderMenuClose)
            {
                // With no columns the width logic is skipped and true is returned.
                if (CategoryItemGrid.ColumnDefinitions.Count > 0)
                {
                    // When the measured free width differs from the display width less the cart
                    // request and two margins, column 0 is set to that measured width less 250
                    // units, floored at 0.
                    if ((CategoryItemGrid.Width - OrderWrapper.Width) !=
                        DeviceDisplay.MainDisplayInfo.Width - OrderWrapper.WidthRequest - 2 * 24)
                    {
                        // For example, a grid 1200 wide with a cart 400 wide gives 800, so column
                        // 0 becomes 550 absolute. A free width of 200 gives 0.
                        var currentWidth = CategoryItemGrid.Width - OrderWrapper.Width;

                        CategoryItemGrid.ColumnDefinitions[0].Width = new GridLength(
                            Math.Max(currentWidth - 250, 0), GridUnitType.Absolute);
                    }
                    else if ((CategoryItemGrid.Width - OrderWrapper.Width) >=
                             DeviceDisplay.MainDisplayInfo.Width - OrderWrapper.WidthRequest - 3 * 24)
                    {
                        return false;
                    }
                }
            }
            else if (!value)
            {
                // Turning tablet mode off runs the same order action as the left button before the
                // flow-specific cleanup.
                OrderActionButtonClickedAction(false);

                switch (AppSetting.Instance.StoreInformation.GlobalAppConfiguration!.AssetsSettings.PosFlow)
                {
                    case PosFlow.HuddlePos:
                    {
                        // The notice layout is hidden only if it is currently visible, so no
                        // redundant change is made.
                        if (BindingContext is OrderViewModel viewModelOuter &&
                            viewModelOuter.DeviceOrderingVm.IsNoticeOptionStackLayoutVisible)
                        {
                            viewModelOuter.DeviceOrderingVm.IsNoticeOptionStackLayoutVisible = false;
                        }
 
                        if (Application.Current?.MainPage is MasterDetailPage masterDetailPage)
                        {
                            // Detaching here means closing the master panel no longer reaches
                            // PopupWindow_PopupWindowRequestClose after tablet mode is turned off.
                            masterDetailPage.IsPresentedChanged -= PopupWindow_PopupWindowRequestClose;
                        }
                    }
                        break;
                    default:
                        break;
                }
            }

            return true;
        }
    }
}
