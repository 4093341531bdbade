/*
 * Code-behind for a catalog search page. The constructor binds the view model's results, catalog
 * types and sort and filter choices to the page's controls. It preselects a cart-saved choice for
 * the purchase-type lookup and finally asks the view model for its parameters. After that, the
 * page reacts to layout and user events: row height follows page width, and a tapped result
 * navigates to its catalog page. The sort button opens a dialog overlay and runs the sort command
 * on a second click. The close button hides the overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Commands;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Data.DTOs;
using Alvevo.Shared.Models;
using Alvevo.Shared.Models.Enums;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogSearchPage : BaseContentPage<CatalogSearchViewModel>
    {
        public CatalogSearchPage()
        {
            // InitializeComponent must run first so that the named XAML controls used below exist.
            InitializeComponent();
            var searchFlux = ViewModel.SearchText.ToFlux();
            CarouselItemsShoppingCart shopping = new CarouselItemsShoppingCart();
            // Takes the first lookup item that is a ChoiceDto with ID "1001", or null when there
            // is none, in which case the shopping carousel keeps its default items and group.
            var purchaseType =
                (from a in ViewModel.Parameters.LookupItems where a is ChoiceDto && ((ChoiceDto)a).ID == "1001" select a)
                    .FirstOrDefault();

            if(purchaseType != null)
            {
                shopping.Items = ((ChoiceDto)purchaseType).Options;
                // GroupValue is copied from the cart only when the cart has a saved choice with ID
                // "1001" whose Value matches one of the options. The cast in this check requires
                // Options to be a List<ChoiceDto> at runtime.
                if(App.ShoppingCart.PartialPricings != null
                    && App.ShoppingCart.PartialPricings.SelectedChoices != null
                    && App.ShoppingCart.PartialPricings.SelectedChoices.
                        Exists(x => x.ID == "1001")
                    && ((List<ChoiceDto>)shopping.Items).
                    Exists(x => x.Value == App.ShoppingCart.PartialPricings.SelectedChoices.
                        FirstOrDefault(c => c.ID == "1001").Value))
                {
                    shopping.GroupValue  = App.ShoppingCart.PartialPricings.SelectedChoices.
                        FirstOrDefault(x => x.ID == "1001").Value;
                }
            }


            //Binding
            CatalogSearchResult.PullToRefreshTrigger = ViewModel.RefreshCommand;
            CatalogSearchResult.ItemTemplate = new CatalogSearchTemplate();
            CatalogSearchResult.BindingContext = ViewModel;
            CatalogSearchResult.ItemsSource = ViewModel.Items;
            CatalogItemsPicker.Items = ViewModel.CatalogTypeItems;
            CatalogItemsPicker.ItemsSource = ViewModel.CatalogTypeItems;
            CatalogItemsPicker.SelectedCatalogType = ViewModel.SelectedCatalogType;
            // The carousel takes the catalog type picker as its binding context, so its bindings
            // resolve against the picker rather than the view model.
            shopping.BindingContext = CatalogItemsPicker;
            SortByButton.CommandParameter = false;

            SortByContent.BackgroundColor = Extensions.GetColor("DarkGray", Color.Black);
            FilterByContent.BackgroundColor = Extensions.GetColor("DarkGray", Color.Black);
            CommonHelper.CommonHelper.SetBackgroundColor(CatalogItemsPicker, true);

            // Five sort choices keyed "0" to "4", each carrying an Order key. The picker below
            // selects index 0, "Name", by default, so the list must never be empty.
            ViewModel.SortByItems = new List<ChoiceDto>
            {
                new ChoiceDto
                {
                    Value = "0",
                    Description = "Name",
                    Order = "name-order"
                },

                new ChoiceDto
                {
                    Value = "1",
                    Description = "Newest to Oldest",
                    Order = "newest-oldest"
                },

                new ChoiceDto
                {
                    Value = "2",
                    Description = "Oldest to Newest",
                    Order = "oldest-newest"
                },

                new ChoiceDto
                {
                    Value = "3",
                    Description = "Price (Low To High)",
                    Order = "price-lowhigh"
                },
                new ChoiceDto
                {
                    Value = "4",
                    Description = "Price (High To Low)",
                    Order = "price-highlow"
                }

            };
            SortByPicker.ItemsSource = ViewModel.SortByItems;
            SortByPicker.SelectedItem = ViewModel.SortByItems[0];
            CommonHelper.CommonHelper.SetPickerTextColor(SortByPicker);

            // The filter list repeats the same five entries as the sort list but is a separate
            // list of separate objects.
            ViewModel.FilterByItems = new List<ChoiceDto>
            {
                new ChoiceDto
                {
                    Value = "0",
                    Description = "Name",
                    Order = "name-order"
                },

                new ChoiceDto
                {
                    Value = "1",
                    Description = "Newest to Oldest",
                    Order = "newest-oldest"
                },

                new ChoiceDto
                {
                    Value = "2",
                    Description = "Oldest to Newest",
                    Order = "oldest-newest"
                },

                new ChoiceDto
                {
                    Value = "3",
                    Description = "Price (Low To High)",
                    Order = "price-lowhigh"
                },
                new ChoiceDto
                {
                    Value = "4",
                    Description = "Price (High To Low)",
                    Order = "price-highlow"
                }

            };
            FilterByPicker.ItemsSource = ViewModel.FilterByItems;
            FilterByPicker.SelectedItem = ViewModel.FilterByItems[0];
            CommonHelper.CommonHelper.SetPickerTextColor(FilterByPicker);
            // Parameters are requested only after every picker and list above has been bound.
            ViewModel.GetParameters();

        }

        /// <summary>
        /// Row height is derived from the page width; calls with zero width are skipped.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width > 0)
            {
                // Branches on the iOS display height: over 636 and under 737 adds 63, under 585
                // adds 73, and any other height adds 83. Other platforms get half the width minus
                // 20. For example, width 375 on a display 667 high gives 375/2 = 187, then 187 -
                // 20 + 63 = 230. Each inner ternary yields the same value on both sides.
                if (Device.RuntimePlatform == Device.iOS)
                    if (DeviceDisplay.MainDisplayInfo.Height > 636.0 && DeviceDisplay.MainDisplayInfo.Height < 737.0)
                        CatalogSearchResult.ItemHeight = DeviceInfo.Platform == DevicePlatform.iOS ?
                     (((int)width / 2) - 20) + 63 : (((int)width / 2) - 20) + 63;
                    else if (DeviceDisplay.MainDisplayInfo.Height < 585.0)
                        CatalogSearchResult.ItemHeight = DeviceInfo.Platform == DevicePlatform.iOS ?
                       (((int)width / 2) - 20) + 73 : (((int)width / 2) - 20) + 73;
                    else
                        CatalogSearchResult.ItemHeight = DeviceInfo.Platform == DevicePlatform.iOS ?
                      (((int)width / 2) - 20) + 83 : (((int)width / 2) - 20) + 83;
                else
                    CatalogSearchResult.ItemHeight = DeviceInfo.Platform == DevicePlatform.iOS ?
                      ((int)width / 2) - 20 : ((int)width / 2) - 20;
            }
        }

        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The cast assumes every row's data is a CatalogSearchItemViewModel.
            var item = (CatalogSearchItemViewModel)e.ItemData;
            LogUtility.LogPage(item.LogItem);
            // The list's selection is cleared right after the tap is logged.
            CatalogSearchResult.SelectedItem = null;

            // The region ID is read through GetRecentSetting, which receives the Preferences get
            // and set methods as delegates.
            var regionId = (string)Constants.Default.RegionId.GetRecentSetting(
                    Xamarin.Essentials.Preferences.Get, Xamarin.Essentials.Preferences.Set);

            // The destination page comes from the item itself. The parameters carry the picker's
            // currently selected catalog type, so SelectedCatalogType must not be null when a row
            // is tapped.
            NavigationService.NavigateTo(item.ToPageId(), nameof(CatalogViewModel.Init),
                t => new CatalogViewModelParameters
                {
                    Id = item.Id,
                    NavigatingFromSearchList = true,
                    GroupValue = CatalogItemsPicker.SelectedCatalogType.Value,
                    GroupId = CatalogItemsPicker.SelectedCatalogType.ID,
                    FromPurchase = false,
                    RegionId = regionId
                });
        }


        /// <summary>
        /// Acts only when both the event args and their item data are present.
        /// </summary>
        private void ListView_ItemBinding(object sender, Syncfusion.ListView.XForms.ItemBindingEventArgs e)
        {
            if (e != null)
            {
                if (e.ItemData != null)
                {
                    var a = (CatalogSearchItemViewModel)e.ItemData;
                    // Only items whose ImageSource contains no "http" reach the title step.
                    if (a.ImageSource.LastIndexOf("http") == -1)
                        ((ContentPage)this.CatalogSearchResult.ItemTemplate.CreateContent()).Title = a.Title != null ? a.Title : "";
                }

            }
        }

        /// <summary>
        /// The first click only shows the dialog. A click while it is visible runs SortByCommand
        /// with the picked choice, which is null if the selection is not a ChoiceDto. The dialog
        /// stays open afterwards.
        /// </summary>
        private void SortByButton_Clicked(object sender, EventArgs e)
        {
            if (CatalogSearchDialogView.IsVisible)
            {
                ViewModel.SortByCommand.Execute(SortByPicker.SelectedItem as ChoiceDto);
            }
            else
                CatalogSearchDialogView.IsVisible = true;

        }



        /// <summary>
        /// Hiding the dialog runs no command, so the next sort click just reopens it with the
        /// previous selection.
        /// </summary>
        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            CatalogSearchDialogView.IsVisible = false;
        }
    }
}
