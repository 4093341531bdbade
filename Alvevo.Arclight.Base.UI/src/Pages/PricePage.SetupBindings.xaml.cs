/*
 * Builds the price page's whole visual tree in code and ties each element's value, visibility or
 * command to a member of the page's PriceViewModel. Every binding is made with the page as source
 * and a lambda reaching through ViewModel with a null-conditional, so the paths still evaluate
 * while the page has no view model. Elements are created and bound first, then nested into
 * layouts, and finally placed in a single Grid that becomes the page Content.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Popups;
using Alvevo.Arclight.Base.UI.Controls.Entry;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.ItemViewModels;
using Alvevo.Arclight.Base.UI.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricePage : BaseContentPage<PriceViewModel>
    {
        #region Overrides of BaseContentPage<PriceViewModel>

        /// <summary>
        /// Runs as the BaseContentPage override, so the controls exist only after the base class
        /// calls it.
        /// </summary>
        protected override void SetupBindings()
        {
            This = this;
            // The view-model Title feeds both the page Title here and titleLabel below.
            This.Bind(this, x => x.ViewModel?.Title, "Title");

            var popupContainer = new ContentView();
            popupContainer.Bind(this, x => x.ViewModel?.IsPopupVisible, "IsVisible");

            var titleLabel = new Label();
            titleLabel.Bind(this, x => x.ViewModel?.Title, "Text");

            var sellerView = new ContentView();
            // sellerView and userSelectionView both take SelectedUser as their BindingContext, so
            // their children bind against the user item rather than the page view model.
            sellerView.Bind(this, x => x.ViewModel?.SelectedUser, "BindingContext");

            var selectUserGesture = new TapGestureRecognizer();
            // Tapping the seller area runs ShowPopupCommand, and popupContainer's visibility
            // follows IsPopupVisible.
            selectUserGesture.Bind(this, x => x.ViewModel?.ShowPopupCommand, "Command");
            sellerView.GestureRecognizers.Add(selectUserGesture);

            var refreshView = new RefreshView();
            refreshView.Bind(this, x => x.ViewModel?.IsRefreshing, "IsRefreshing");
            refreshView.Bind(this, x => x.ViewModel?.ReloadCommand, "Command");

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.Bind(this, x => x.ViewModel?.IsBusy, "IsRunning");

            // hiddenPrice, btnVisibility and priceLabel are stored on the page rather than in
            // locals, so other members of the page can reach them after setup.
            hiddenPrice = new Label();
            // hiddenPrice and btnVisibility share CanEditPrice, so they always appear and
            // disappear together.
            hiddenPrice.Bind(this, x => x.ViewModel?.CanEditPrice, "IsVisible");

            btnVisibility = new Label();
            btnVisibility.Bind(this, x => x.ViewModel?.CanEditPrice, "IsVisible");

            priceLabel = new PriceLabel();
            priceLabel.Bind(this, x => x.ViewModel?.CurrencySymbol,
                "CurrencySymbol");

            priceLabel.Bind(this, x => x.ViewModel?.ShouldDisplayPriceInclusiveOfTax,
                "ShouldDisplayPriceInclusiveOfTax");

            priceLabel.Bind(this, x => x.ViewModel?.OriginalPrice,
                "Price");

            // OriginalPrice feeds both Price and CurrencyPrice of the same label, whereas
            // newPriceLabel further down receives only Price.
            priceLabel.Bind(this, x => x.ViewModel?.OriginalPrice,
                "CurrencyPrice");

            var minimumPriceLayout = new StackLayout();
            minimumPriceLayout.Bind(this, x => x.ViewModel?.ShouldShowMinimumPrice, "IsVisible");

            var minimumPriceCurrencyLabel = new Label();
            minimumPriceCurrencyLabel.Bind(this, x => x.ViewModel?.CurrencySymbol, "Text");

            var minimumPriceLabel = new PriceLabel();
            minimumPriceLabel.Bind(this, x => x.ViewModel?.CurrencySymbol,
                "CurrencySymbol");
            minimumPriceLabel.Bind(this, x => x.ViewModel?.ShouldDisplayPriceInclusiveOfTax,
                "ShouldDisplayPriceInclusiveOfTax");
            minimumPriceLabel.Bind(this, x => x.ViewModel?.MinimumPrice,
                "Price");
            minimumPriceLabel.Bind(this, x => x.ViewModel?.MinimumPrice,
                "CurrencyPrice");

            var warningLayout = new StackLayout();
            warningLayout.Bind(this, x => x.ViewModel?.IsWarningMessageVisible, "IsVisible");

            var warningDivider = new BoxView();
            warningDivider.Bind(this, x => x.ViewModel?.IsWarningMessageVisible, "IsVisible");

            var approvalWarningLabel = new Label();
            // This label also sits inside warningLayout, so it shows only when
            // IsMimimumPriceApprovalRequired and IsWarningMessageVisible are both true.
            approvalWarningLabel.Bind(this, x => x.ViewModel?.IsMimimumPriceApprovalRequired, "IsVisible");
            // The approval text is a fixed resource string, unlike the minimum-price warning whose
            // text comes from the view model.
            approvalWarningLabel.Text = Core.Resources.AppResource.ApprovalRequired;

            var minimumPriceWarningLabel = new Label();
            minimumPriceWarningLabel.Bind(this, x => x.ViewModel?.IsWarningMessageVisible, "IsVisible");
            minimumPriceWarningLabel.Bind(this, x => x.ViewModel?.WarningMessageMinimumPrice, "Text");

            var newPriceLabel = new PriceLabel();
            newPriceLabel.Bind(this, x => x.ViewModel?.CurrencySymbol,
                "CurrencySymbol");
            newPriceLabel.Bind(this, x => x.ViewModel?.ShouldDisplayPriceInclusiveOfTax,
                "ShouldDisplayPriceInclusiveOfTax");
            newPriceLabel.Bind(this, x => x.ViewModel?.NewPrice,
                "Price");

            var NewPriceEntry = new Entry();
            NewPriceEntry.Bind(this, x => x.ViewModel?.NewPrice, "Text");
            // BooleanInverseConverter flips the flag, so IsReadOnly true disables the entry and
            // false enables it. The binding is one way, so the entry never writes back to
            // IsReadOnly.
            NewPriceEntry.Bind(this, x => x.ViewModel?.IsReadOnly,
                "IsEnabled",
                BindingMode.OneWay,
                BooleanInverseConverter.Default);

            var ConfirmButton = new Button();
            ConfirmButton.Bind(this, x => x.ViewModel?.ConfirmCommand, "Command");

            var divider = new BoxView();
            divider.Bind(this, x => x.ViewModel?.ShouldShowDivider,
                "IsVisible");

            var priceHistoryLayout = new StackLayout();
            priceHistoryLayout.Bind(this, x => x.ViewModel?.ShouldShowPriceHistory, "IsVisible");

            // Single selection means each tap changes the selection and runs SelectItemCommand.
            var priceHistoryList = new CollectionView { SelectionMode = SelectionMode.Single };
            priceHistoryList.Bind(this, x => x.ViewModel?.PriceHistoryItems, "ItemsSource");
            priceHistoryList.Bind(this, x => x.ViewModel?.SelectItemCommand, "SelectionChangedCommand");

            var noItemsImage = new Image();
            noItemsImage.Bind(this, x => x.ViewModel?.ShouldShowNoItemsImage,
                "IsVisible");

            var userSelectionView = new ContentView();
            userSelectionView.Bind(this, x => x.ViewModel?.SelectedUser,
                "BindingContext");

            popupContainer.Content = userSelectionView;

            minimumPriceLayout.Children.Add(minimumPriceCurrencyLabel);
            minimumPriceLayout.Children.Add(minimumPriceLabel);

            warningLayout.Children.Add(warningDivider);
            warningLayout.Children.Add(approvalWarningLabel);
            warningLayout.Children.Add(minimumPriceWarningLabel);

            priceHistoryLayout.Children.Add(priceHistoryList);
            priceHistoryLayout.Children.Add(noItemsImage);

            // The order of these children sets the top-to-bottom order on screen.
            var priceLayout = new StackLayout
            {
                Children =
                {
                    titleLabel,
                    sellerView,
                    hiddenPrice,
                    priceLabel,
                    btnVisibility,
                    minimumPriceLayout,
                    warningLayout,
                    newPriceLabel,
                    NewPriceEntry,
                    divider,
                    ConfirmButton,
                    priceHistoryLayout
                }
            };

            // Wrapping the stack in a ScrollView lets the content scroll inside the RefreshView.
            // The pull gesture then sets IsRefreshing and runs ReloadCommand.
            refreshView.Content = new ScrollView { Content = priceLayout };

            // Grid children with no row or column share the same cell, and later children draw
            // over earlier ones. The loading indicator therefore covers the content, and the popup
            // container covers both.
            Content = new Grid
            {
                Children =
                {
                    refreshView,
                    loadingIndicator,
                    popupContainer
                }
            };
        }

        #endregion
    }
}
