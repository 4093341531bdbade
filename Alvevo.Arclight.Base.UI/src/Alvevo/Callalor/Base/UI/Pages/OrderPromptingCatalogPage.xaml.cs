/*
 * Binds the catalog page's controls to its view model and, whenever a non-null catalog is
 * selected, fills each catalog item's stock-count and order-history fields from values stored in
 * device preferences. The preference keys combine the outlet's store identifier, the catalog ID
 * and the item ID, so these reads need ViewModel.Outlet and SelectedCatalog to be set. Each
 * subscription and binding is registered through DisposeWith.
 */
using Alvevo.Callalor.Base.Core.Services.Interfaces;
using Alvevo.Callalor.Base.Core.ViewModels;
using FFImageLoading.Svg.Forms;
using Humanizer;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
    {
        public OrderPromptingCatalogPage() : base()
        {
            InitializeComponent();
        }

        protected override void SetControlBindings()
        {
            base.SetControlBindings();

            // Reloads the per-item figures each time SelectedCatalog changes to a non-null value;
            // a null catalog is ignored.
            DisposeWith(ViewModel.WhenAnyValue(vm => vm.SelectedCatalog).Subscribe(
                catalog =>
                {
                    if (catalog is { })
                    {
                        SetHistoryCatalogItems();
                    }
                }));

            DisposeWith(ViewModel.WhenAnyValue(vm => vm.StockCountingEvents).Subscribe(
                events =>
                {
                    // The carousel shows only while the events collection has at least one entry;
                    // Any() is called on the value directly.
                    StockCountingEventsCarousel.IsVisible = events.Any();
                }));

            DisposeWith(this.OneWayBind(ViewModel, vm => vm.IsBusy, view => view.IndicatorView.IsVisible));

            // A brand image string that is null or not an absolute URI leaves the image empty.
            DisposeWith(this.OneWayBind(ViewModel, vm => vm.SelectedCatalog.Brand.BrandImageSource, view => view.BrandImage.Source, imageSource => Uri.TryCreate(imageSource, UriKind.Absolute, out var imageUri) ? ImageSource.FromUri(imageUri) : null));

            // The page title follows the selected catalog's brand name.
            DisposeWith(this.OneWayBind(ViewModel, vm => vm.SelectedCatalog.Brand.BrandName, view => view.ContentPage.Title));

            // Throttle passes a busy value only after it has stayed unchanged for 250 ms, then
            // delivers it on the main thread, so only the last value within a quick run of changes
            // reaches IndicatorView.
            DisposeWith(ViewModel.WhenAnyValue(x => x.IsBusy).
                Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler).
                Subscribe(busy =>
                {
                    IndicatorView.IsVisible = busy;
                }));
            DisposeWith(ViewModel.WhenAnyValue(vm => vm.SelectedCatalog).Subscribe(
                catalog =>
                {
                    if (catalog is { })
                    {
                        SetHistoryCatalogItems();
                    }
                }));

        }

        /// <summary>
        /// Stock counts are read before order history, and both loops rewrite every item in the
        /// selected catalog.
        /// </summary>
        private void SetHistoryCatalogItems()
        {
            ComputeStockCounter();
            ComputeOrderHistory();
        }

        private void ComputeStockCounter()
        {
            var catalogItems = ViewModel.SelectedCatalog.CatalogItems;
            // For store "S1", catalog 7 and item 42, the quantity key is "S1_7_42" and the date
            // key is "S1_7_42_LastStockCountDate"; missing keys yield "0" and DateTime.MinValue
            // formatted as "01/01/0001".
            for (var i = 0; i < catalogItems.Count; i++)
            {
                var catalogItem = catalogItems[i];

                // The stored string is converted to decimal with 0 passed as the default.
                catalogItem.StockCountQuantity = Preferences.Get($"{ViewModel.Outlet.StoreIdentifier}_{ViewModel.SelectedCatalog.CatalogID}_{catalogItem.CatalogItemID}", 0.ToString()).ToDecimalOrDefault(0);
                catalogItem.StockCountEventDateString = Preferences.Get($"{ViewModel.Outlet.StoreIdentifier}_{ViewModel.SelectedCatalog.CatalogID}_{catalogItem.CatalogItemID}_LastStockCountDate", DateTime.MinValue.ToString("dd/MM/yyyy"));
            }
        }

        private void ComputeOrderHistory()
        {
            var catalogItems = ViewModel.SelectedCatalog.CatalogItems;
            // Uses the same key scheme as the stock counter, with the suffixes
            // _OrderHistoryQuantity and _OrderHistoryEventDateString; absent entries give 0 and
            // "01/01/0001".
            for (var i = 0; i < catalogItems.Count; i++)
            {
                var catalogItem = catalogItems[i];

                catalogItem.OrderHistoryQuantity = Preferences.Get($"{ViewModel.Outlet.StoreIdentifier}_{ViewModel.SelectedCatalog.CatalogID}_{catalogItem.CatalogItemID}_OrderHistoryQuantity", 0.ToString()).ToDecimalOrDefault(0);
                catalogItem.OrderHistoryEventDateString = Preferences.Get($"{ViewModel.Outlet.StoreIdentifier}_{ViewModel.SelectedCatalog.CatalogID}_{catalogItem.CatalogItemID}_OrderHistoryEventDateString", DateTime.MinValue.ToString("dd/MM/yyyy"));
            }
        }
    }

}
