/*
 * Builds this page's bottom tab bar from the view model's role and permission flags, and calls the
 * appearing and disappearing hooks on each tab's view model as the selection moves. It also shows
 * and hides a loading overlay with fade and slide animations. The overlay is driven by "PopupShow"
 * and "PopupHide" messages, by the view model's IsUpdatePromptVisible property and by a toggle
 * handler, which all write the shared _isPanelOn field. Tabs are built once the view model is set,
 * and OnDestroyed passes ViewDestroy to every tab's view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.UI.Views.Controls;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : BaseContentPage<RootViewModel>
    {
        public RootPage()
        {
            InitializeComponent();
            // _isPanelOn is still false here, so the hide branch runs: the overlay animates out
            // and then all three elements are made invisible.
            UpdateSynchronizingDataVisibilityAsync(_isPanelOn);
            // Sets the panel's starting offset to 100, the hidden position that the show animation
            // slides up from.
            InitialLoadingPanel.TranslationY = 100;

            SubscribeToEvents();
        }

        /// <summary>
        /// Latest requested overlay state. The hide animation reads it once it ends, to see whether
        /// a show was requested while it ran.
        /// </summary>
        bool _isPanelOn; 
        public void SubscribeToEvents()
        {
            // Messages from a sender of any type are accepted. The subscriber is this page, so
            // UnsubscribeToEvents removes them by the same two message names.
            MessagingCenter.Subscribe<object>(this, "PopupShow", (sender) => {
                _isPanelOn = true;
                UpdateSynchronizingDataVisibilityAsync(_isPanelOn);
            });

            MessagingCenter.Subscribe<object>(this, "PopupHide", (sender) => {
                _isPanelOn = false;
                UpdateSynchronizingDataVisibilityAsync(_isPanelOn);
            });
        }

        public void UnsubscribeToEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PopupShow");
            MessagingCenter.Unsubscribe<object>(this, "PopupHide");
        }

        protected override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The tabs are built before the property watch is attached, because this async void
            // method awaits the first tab's page load.
            await GenerateTabsAsync();

            this.OnChanged(ViewModel, () => ViewModel.IsUpdatePromptVisible, ()=> 
            {
                // Copies the property into _isPanelOn so that the toggle handler flips from the
                // current state.
                _isPanelOn = ViewModel.IsUpdatePromptVisible;
                UpdateSynchronizingDataVisibilityAsync(ViewModel.IsUpdatePromptVisible);
            });
        }

        /// <summary>
        /// Roles are tested in order. A view model flagged both IsDirect and IsRep gets the direct
        /// tabs, and one with no role flag set gets the consumer tabs.
        /// </summary>
        List<BottomTabMeta> GetTabs()
        {
            bool hasPaymentPage = ViewModel.CanViewPaymentPage;
            bool hasDocumentViewGroups = ViewModel.HasDocumentViewGroups;
            bool hasMangoCreditTab = ViewModel.CanViewMangoCreditPage;
            bool hasToDoPage = ViewModel.CanViewToDoPage;
            bool hasPerformTaskPage = ViewModel.CanViewPerformTaskPage;
            bool hasCustomersTab = ViewModel.CanViewCustomersTab;

            var canCreateStockItemAssembly = ViewModel.CanCreateStockItemAssembly;

            if (ViewModel.IsDirect)
            {
                return BottomTabFactory.GetDirectTabs(hasPerformTaskPage, hasPaymentPage, hasDocumentViewGroups, hasMangoCreditTab, hasCustomersTab);
            }
            else if (ViewModel.IsRep)
            {
                return BottomTabFactory.GetRepTabs(hasToDoPage, IsLoadingNewHomePage);
            }
            else if (ViewModel.IsInventory)
            {
                return BottomTabFactory.GetInventoryTabs(canCreateStockItemAssembly);
            }
            else if (ViewModel.IsDrive)
            {
                return BottomTabFactory.GetDriveTabs();
            }
            else
            {
                return BottomTabFactory.GetConsumerTabs();
            }
        }

        public int PreviousPosition { get; set; }
        /// <summary>
        /// Reads ViewModel.Session.CurrentUser, so it is valid only after the view model has been
        /// set.
        /// </summary>
        public bool IsLoadingNewHomePage => ViewModel.Session.CurrentUser.Can("read_native_insights");

        async Task GenerateTabsAsync()
        {
            List<BottomTabMeta> tabs = GetTabs();
            var tabItems = bottomTabView.TabItems;

            // Only the first tab has its page loaded here. Other tabs load their view when the
            // selection handler first reaches them.
            bool first = true;

            Thickness menuMargin = ConstantValues.MenuMarginForBoRep;
            foreach (BottomTabMeta tab in tabs)
            {
                string tabName = tab.TabName;
                Type viewSegmentType = tab.ViewSegmentType;
                BaseViewModel viewModel = tab.ViewModel;
                string tabIcon = tab.TabIcon;
                var botab = new BoTabViewItem { MenuMargin = menuMargin, Text = string.Empty, TabViewModel = viewModel, Icon = tabIcon, ViewType = viewSegmentType, AutomationId = "tab" + tabName };

                // Keeps the history tab in a static holder, matched by tab name. It is overwritten
                // each time tabs are generated.
                if (tab.TabName == BottomTabFactory.HistoryTab.TabName)
                    ConstantValues.HistoryBottomTab = botab;

                if (first)
                {
                    await botab.LoadPageAsync();
                    first = false;
                }

                tabItems.Add(botab);
            }
        }

        /// <summary>
        /// The loaded content's binding context must be a BaseViewModel for the appearing hooks to
        /// be called on it.
        /// </summary>
        public static async Task LoadBottomTabAsync(BoTabViewItem botab)
        {
            await botab.LoadViewAsync();
            var viewModel = botab.Content.BindingContext as BaseViewModel;
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
        }

        async void BottomTabView_SelectionChangedAsync(object sender, TabSelectionChangedEventArgs e)
        {
            var tabView = sender as TabView;
            // Selecting the current tab again does nothing. Example: moving from 0 to 2 gives tab
            // 0 its disappearing hooks, then sets PreviousPosition to 2, then loads tab 2's view,
            // then gives tab 2 its appearing hooks.
            if (PreviousPosition != e.NewPosition)
            {
                TriggerTabBindingContextDisappearEvents(PreviousPosition);
                PreviousPosition = e.NewPosition;
                // The view is loaded before the appear events so that its binding context exists
                // when they are called.
                await (tabView.TabItems[e.NewPosition] as BoTabViewItem).LoadViewAsync();
                TriggerTabBindingContextAppearEvents(e.NewPosition);
            }
        }

        void TriggerTabBindingContextDisappearEvents(int tabPosition)
        {
            BaseViewModel viewModel = (bottomTabView.TabItems[tabPosition] as BoTabViewItem).Content.BindingContext as BaseViewModel;
            viewModel.ViewDisappearing();
            viewModel.ViewDisappeared();
        }

        void TriggerTabBindingContextAppearEvents(int tabPosition)
        {
            BaseViewModel viewModel = bottomTabView.TabItems[tabPosition].Content.BindingContext as BaseViewModel;
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
        }

        void ToggleSynchronizingDataVisibility(object sender, EventArgs e)
        {
            _isPanelOn = !_isPanelOn;
            // The new state is written back to the view model so that IsUpdatePromptVisible
            // matches the overlay.
            ViewModel.IsUpdatePromptVisible = _isPanelOn;
            ViewModel.SetIsFirstTimeLoadFalse();
            UpdateSynchronizingDataVisibilityAsync(_isPanelOn);
        }

        /// <summary>
        /// Animation length in milliseconds. The panel's own fade-in uses a shorter 100.
        /// </summary>
        readonly uint _transitionSpeed = 300;

        async void UpdateSynchronizingDataVisibilityAsync(bool isSynchronizingDataVisible)
        {
            if (isSynchronizingDataVisible)
            {
                // The elements are made visible at opacity 0 first, so they fade in from
                // transparent. The background fades to 0.4 and the panel to 1 while it slides from
                // 100 to 0.
                InitialLoadingPanel.IsVisible = isSynchronizingDataVisible;
                InitialLoadingPanelBg.IsVisible = isSynchronizingDataVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isSynchronizingDataVisible;
                InitialLoadingPanelBg.Opacity = 0;
                InitialLoadingPanelBgTopBar.Opacity = 0;
                InitialLoadingPanel.Opacity = 0;
                await Task.WhenAll(InitialLoadingPanelBg.FadeTo(0.4d, _transitionSpeed, Easing.CubicInOut),
                              InitialLoadingPanelBgTopBar.FadeTo(0.4d, _transitionSpeed, Easing.CubicInOut),
                              InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut),
                              InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));
            }
            else
            {
                await Task.WhenAll(InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                              InitialLoadingPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                              InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                              InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut));

                // A show requested during the 300 ms hide leaves the elements visible, so the
                // running show animation is not cut off.
                if (_isPanelOn)
                    return;

                InitialLoadingPanel.IsVisible = isSynchronizingDataVisible;
                InitialLoadingPanelBg.IsVisible = isSynchronizingDataVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isSynchronizingDataVisible;
            }
        }


        protected override void OnDestroyed()
        {

            foreach (var item in this.bottomTabView.TabItems)
            {
                // The null-conditional chain skips items that are not BoTabViewItem or have no
                // content, such as tabs never selected.
                BaseViewModel viewModel = (item as BoTabViewItem)?.Content?.BindingContext as BaseViewModel;
                if (viewModel != null)
                    viewModel.ViewDestroy();
            }

            // The base teardown runs last, after every tab's view model has been told it is
            // destroyed.
            base.OnDestroyed();
        }

    }
}
