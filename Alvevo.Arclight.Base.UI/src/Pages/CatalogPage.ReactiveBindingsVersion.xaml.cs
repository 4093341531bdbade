/*
 * Wires the catalog page's XAML controls to its view model with ReactiveUI in the constructor.
 * Each WhenAnyValue...BindTo pushes a view-model property or command one way onto a control, and
 * user actions come back through commands, messages or handler methods. Event streams from the
 * infinite-scroll list, user combo box, search overlay, add-to-cart button, category layout and
 * product-details view are filtered and then forwarded. Many subscriptions are tied to
 * ViewCompositeDisposable so they end together. Everything depends on InitializeComponent having
 * created the named controls first.
 */
using EssentialUIKit.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Services.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.CustomControls;
using Alvevo.Arclight.Base.UI.CustomRenderers.Platform;
using Alvevo.Arclight.Base.UI.CustomControls.ControlsAnimation;
using Alvevo.Arclight.Base.UI.CustomSelectors;
using Alvevo.Arclight.Base.UI.Helpers;
using Syncfusion.DataSource;
using Syncfusion.SfListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.Expander;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        public CatalogPage()
        {
            // Runs first because every binding and event stream below refers to controls that only
            // exist once the XAML is loaded.
            InitializeComponent();

            #region Set Up Bindings

            // The chained path vm.ViewModel.X re-emits when either ViewModel or the property
            // changes, so these bindings also follow a view model assigned after construction.
            _ =  this
                .WhenAnyValue(vm => vm.ViewModel.ToggleSearchModeCommand)
                .BindTo(this, page => page.SearchButton.Command)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.SearchModeDisplay)
                .BindTo(this, page => page.SearchTypeLabel.Text)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.ScanBarcodeCommand)
                .BindTo(this, page => page.ScanBarcodeButton.Command)
                .DisposeWith(ViewCompositeDisposable);

            // BindTo is one-way, so checking the button does not write IsSearching back; the
            // toggle only takes effect through ToggleSearchModeCommand.
            _ = this
                .WhenAnyValue(vm => vm.ViewModel.IsSearching)
                .BindTo(this, page => page.SearchButton.IsChecked)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.SearchCommand)
                .BindTo(this, page => page.SearchView.SearchCommand)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.SearchText)
                .BindTo(this, page => page.MainSearchBar.Text)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.DisplayCartLineItemQuantity)
                .BindTo(this, page => page.CartItemQuantityLabel.Text)
                .DisposeWith(ViewCompositeDisposable);

            _ = this.WhenAnyValue(vm => vm.ViewModel.IsSelectionMode)
                .BindTo(this, page => page.SelectionFab.IsVisible)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.GoToCartCommand)
                .BindTo(this, page => page.GoToCartButton.Command)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.SortFilterCommand)
                .BindTo(this, page => page.SelectSortFilterButton.Command)
                .DisposeWith(ViewCompositeDisposable);

            _ = this
                .WhenAnyValue(vm => vm.ViewModel.SwitchViewCommand)
                .BindTo(this, page => page.SwitchViewButton.Command)
                .DisposeWith(ViewCompositeDisposable);

            // Uses Subscribe instead of BindTo, so each new Items value replaces the list's whole
            // Items reference.
            _ = this.WhenAnyValue(vm => vm.ViewModel.Items).Subscribe(items => CatalogInfiniteScrollListView.Items = items);

            _ =  this.WhenAnyValue(vm => vm.ViewModel.IsBusy).BindTo(this, page => page.RefreshAnimationBehavior.IsAnimating);

            _ =  this.WhenAnyValue(vm => vm.ViewModel.ShouldShowUserDetails).BindTo(this, page => page.CRMExpander.IsExpanded);

            _ =  this.WhenAnyValue(vm => vm.ViewModel.SwitchUsersCommand).BindTo(this, page => page.UserTapGestureRecognizer.Command);

            // Null selections are filtered out, so clearing SelectedUser leaves the combo box
            // showing its previous user.
            _ =  this.WhenAnyValue(vm => vm.ViewModel.SelectedUser)
                .Where(selectedUser => selectedUser != null)
                .BindTo(this, page => page.UserEntryComboBox.SelectedItem);

            _ =  this.WhenAnyValue(vm => vm.ViewModel.AddWholesaleProductToCartCommand).BindTo(this, page => page.AddToCartButton.Command);

            _ =  this.WhenAnyValue(vm => vm.ViewModel.ShouldShowWholesaleProductDetails).BindTo(this, page => page.ProductDetailsView.IsVisible);

            _ =  this.WhenAnyValue(vm => vm.ViewModel.WholesaleProductDetailsItemViewModel).BindTo(this, page => page.ProductDetailsView.ViewModel);

            #endregion Set Up Bindings

            #region Subscriptions

            // The condition is checked on every event, so scroll handling runs only when the
            // platform is iOS or the vertical scroll bar is Default, and the scrolling indicator
            // is Default; other scroll events are dropped.
            _ =  CatalogInfiniteScrollListView
                .Events()
                .Scrolled
                .Where(eventArguments => (Device.RuntimePlatform == Device.iOS || CatalogInfiniteScrollListView.VerticalScrollBarVisibility == ScrollBarVisibility.Default) && CatalogInfiniteScrollListView.ScrollingIndicatorType == ScrollingIndicatorType.Default)
                .Subscribe(eventArguments => OnCatalogListViewScrolled(this, eventArguments))
                .DisposeWith(ViewCompositeDisposable);

            // A cleared selection or an item that is not a SelectedUserItemViewModel casts to null
            // and is dropped. ViewModel.SelectedUserChangedCommand is read once here, not re-read
            // if ViewModel changes.
            _ =  UserEntryComboBox
                .Events()
                .SelectionChanged
                .Select(_ => UserEntryComboBox.SelectedItem as SelectedUserItemViewModel)
                .Where(selectedUser => selectedUser != null)
                .InvokeCommand(ViewModel.SelectedUserChangedCommand)
                .DisposeWith(ViewCompositeDisposable);

            // Events whose first selected item is null are dropped, so an emptied selection does
            // not trigger a search or a filter.
            _ =  SearchOverlayCollectionView
                .Events()
                .SelectionChanged
                .Where(eventPattern => eventPattern.EventArgs.CurrentSelection.FirstOrDefault() != null)
                .Subscribe(eventPattern =>
                {
                    // Three outcomes: with the search view visible, the item's Name becomes the
                    // search text; with a manufacturers or warehouses context, a filter message is
                    // sent at once; otherwise a filter message is sent and the category panel is
                    // closed after a delay.
                    if (SearchView.IsVisible)
                    {
                        // The text is set on the control before SearchCommand runs with a null
                        // argument.
                        MainSearchBar.Text = (eventPattern.Sender as SfCollectionView).SelectedItem.GetStringForProperty(nameof(ILowerLevelCategoryItemViewModel.Name));
                        ViewModel.SearchCommand.Execute(null);
                    }
                    else if (SearchOverlayCollectionView.BindingContext is ManufacturersCatalogViewModel || SearchOverlayCollectionView.BindingContext is WarehousesCatalogViewModel)
                    {
                        // Sends the first selected item's ID, then empties the selection right
                        // away.
                        _ = NavigationExtensions.MessagingService.Send(new FilterByParameterRequestMessage<string>(eventPattern.EventArgs.CurrentSelection.FirstOrDefault().GetStringForProperty(nameof(ILowerLevelCategoryItemViewModel.ID))));
                        ((IList<object>)eventPattern.EventArgs.CurrentSelection).Clear();
                    }
                    else
                    {
                        // Same ID message as the manufacturers and warehouses case, but here the
                        // selection is cleared only inside the timer below.
                        _ = NavigationExtensions.MessagingService.Send(new FilterByParameterRequestMessage<string>(eventPattern
                            .EventArgs
                            .CurrentSelection
                            .FirstOrDefault()
                            .GetStringForProperty(nameof(ILowerLevelCategoryItemViewModel.ID))));

                        // The callback returns false, so it runs once, 0.1 seconds after the
                        // message is sent.
                        Device.StartTimer(TimeSpan.FromSeconds(0.1),
                            () =>
                        {
                            // The fade runs for 85 ms. Its continuation may run off the UI thread,
                            // so IsVisible is set through the main thread. SelectSortFilterCommand
                            // runs without waiting for the fade to finish.
                            _ = CategoryFrame.FadeTo(0, 85).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => CategoryFrame.IsVisible = false));
                            ViewModel.SelectSortFilterCommand.Execute("Category");
                            ((IList<object>)eventPattern.EventArgs.CurrentSelection).Clear();
                            return false;
                        });
                    }
                })
                .DisposeWith(ViewCompositeDisposable);

            // The ValueEventArgs are ignored, and the handler always gets a new empty EventArgs.
            _ = Observable.FromEventPattern<ValueEventArgs>(rh => AddToCartButton.Clicked += rh, rh => AddToCartButton.Clicked -= rh)
                .Subscribe(events => OnCatalogListViewAddToCartButtonClicked(this, new EventArgs()))
                .DisposeWith(ViewCompositeDisposable);

            // SelectMany with an async lambda holds back a tap until WaitForPageToFinishRefreshing
            // completes while the refresh animation is running. Taps that arrive during a refresh
            // each wait on their own and are forwarded as they finish.
            _ = Observable.FromEventPattern<CategoryTappedEventArgs>(rh => LowerLevelCategoryStackLayout.CategoryWasTapped += rh, rh => LowerLevelCategoryStackLayout.CategoryWasTapped -= rh)
                .SelectMany(async eventPattern =>
                {
                    if (RefreshAnimationBehavior.IsAnimating)
                    {
                        await WaitForPageToFinishRefreshing();
                    }

                    return eventPattern;
                })
                .Subscribe(eventPattern => OnCatalogLowerLevelCategoriesStackLayoutCategoryTapped(this, eventPattern.EventArgs))
                .DisposeWith(ViewCompositeDisposable);

            // Unloaded is forwarded with a new empty EventArgs. The resize subscription below
            // passes its arguments through unchanged.
            _ =  ProductDetailsView
                .Events()
                .Unloaded
                .Subscribe(_ => OnWholesaleProductDetailsViewControlUnloaded(this, new EventArgs()))
                .DisposeWith(ViewCompositeDisposable);

            _ =  ProductDetailsView
                .Events()
                .ViewResized
                .Subscribe(eventArgs => OnWholesaleProductDetailsViewControlResized(this, eventArgs))
                .DisposeWith(ViewCompositeDisposable);

            #endregion Subscriptions
        }
    }
}
