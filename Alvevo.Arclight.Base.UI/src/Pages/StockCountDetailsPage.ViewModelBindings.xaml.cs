/*
 * Ties a stock count details page to its view model through reactive subscriptions that swap the
 * option button panel, visual states and status icon as the product being counted and the user's
 * choice change. The constructor loads the XAML controls that ViewModelBindings touches, and every
 * subscription is tied to the given CompositeDisposable so it ends with it. A chosen option picks
 * a button grid from lookup tables, rewires that grid's Clicked handlers from the bottom table,
 * records the choice in oldUserChoice and raises UserChoiceCompleted. ApplyStockOutGroupStyle is
 * shared by two subscriptions and picks between the stock-out look and an orientation state.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Humanizer;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountDetailsPage : BaseContentPage<StockCountDetailsViewModel>
    {
        public StockCountDetailsPage()
        {
            InitializeComponent();
            // Each lambda reads ViewModel and StockCountInProgressedProduct when it is invoked,
            // not when the dictionary is built, so an entry always acts on the current product.
            FuncFistHalfOptionButtonsActions = new Dictionary<string, Func<Unit, StockCountDetailsItemViewModel>>()
            {
                [DefaultOptionButtonsText.Check] = _ =>
                ViewModel.CheckStockQuantityAsync(ViewModel.StockCountInProgressedProduct),

                [DefaultOptionButtonsText.Cancel] = _ =>
                ViewModel.CancelStockQuantityAsync(ViewModel.StockCountInProgressedProduct),

                [DefaultOptionButtonsText.Edit] = _ =>
                ViewModel.EditStockQuantityAsync(ViewModel.StockCountInProgressedProduct),
            };
        }
        protected override void ViewModelBindings(CompositeDisposable disposables)
        {
            // These are plain assignments, not bindings, so if the view model later replaces
            // either collection instance, the controls keep the old one.
            ProductsCollection.ItemsSource = ViewModel.StockCountedProductCollection;
            StockCountedItemVariationShelfLocationsComboBox.DataSource = ViewModel.DamagedPhotos;

            // Fires when either quantity of the in-progress product changes, and the Where guard
            // drops emissions while no product is in progress. Rebuilding the half panel and
            // clearing oldUserChoice returns the options to their starting layout.
            ViewModel.WhenAnyValue(x => x.StockCountInProgressedProduct.StockCountQuantity,
                x => x.StockCountInProgressedProduct.StockCountDamagedQuantity)
            .Where(_ => ViewModel.StockCountInProgressedProduct is not null)
            .Subscribe(_ =>
            {
                OptionButton.Content = ViewModel.GetHalfOptionButtons(ViewModel.StockCountInProgressedProduct);
                oldUserChoice = string.Empty;
            })
            .DisposeWith(disposables);

            // A null product also passes this type test, and ApplyStockOutGroupStyle returns early
            // for it.
            ViewModel.WhenAnyValue(x => x.StockCountInProgressedProduct)
                .Where(e => e is not ProductStockCountProductDetailsItemViewModel)
                .Subscribe(_ => ApplyStockOutGroupStyle()).DisposeWith(disposables);

            ViewModel.WhenAnyValue(x => x.ShowLineRemarksDialog)
            .Subscribe(_ =>
            {
                // Clearing the text when the dialog closes makes it open empty next time.
                if (!ViewModel.ShowLineRemarksDialog)
                    LineItemRemarkEntry.Text = null;
            }).DisposeWith(disposables);

            ViewModel.WhenAnyValue(x => x.StockCountInProgressedProduct)
               .Where(_ => ViewModel.StockCountInProgressedProduct is not null)
               .Subscribe(_ =>
               {
                   if (ViewModel.StockCountInProgressedProduct.ActionState.Equals(StockCountingTypes.NotCounted))
                   {
                       OptionButton.Content = new StackLayout();
                       var orientation = DeviceDisplay.MainDisplayInfo.Orientation;
                       // Portrait goes to the Portrait state, and every other orientation,
                       // including unknown, goes to Landscape.
                       if (orientation == DisplayOrientation.Portrait)
                           ContentOptionalShowVisualState.GoToStateAsync(nameof(AdaptiveOrientationState.Portrait));
                       else
                           ContentOptionalShowVisualState.GoToStateAsync(nameof(AdaptiveOrientationState.Landscape));
                   }
               }).DisposeWith(disposables);

            // Matches the moment a choice is cleared after one was made. The state change is
            // started without awaiting it, and the icon switches about 600 ms later.
            ViewModel.WhenAnyValue(x => x.OldUserChoice, x => x.UserChoice)
                .Where(x => (x.Item1 is not null) && (x.Item2 == null))
                .Subscribe(async _ =>
                {
                    ContentOptionalShowVisualState.GoToStateAsync(AdaptiveOrientationState.Initial);
                    await Task.Delay(600);
                    StatusIconUrl = new("status_stockout.svg");
                }).DisposeWith(disposables);

            ViewModel.WhenAnyValue(x => x.UserChoice)
                .Where(_ => ViewModel.UserChoice is not null)
                .Subscribe(userChoice =>
                {
                    // Edit picks the top-to-bottom grid, while Cancel and Check share the top-two
                    // grid. These three are the only keys in those two tables.
                    OptionButton.Content = userChoice == DefaultOptionButtonsText.Edit?
                     (TopToBottomOptionButtons)FuncTopToBottomOptionButtonsActions[userChoice](Unit.Default) :
                     (TopTwoOptionButtons)FuncTopTwoOptionButtonsActions[userChoice](Unit.Default);

                    (var action, var result) = FuncBottomOptionButtonsActions[userChoice];
                    (result as Grid).Children.ForEach(_ =>
                    {
                        // The return only ends this lambda call, so every Button child of the grid
                        // from the bottom table loses the handler, not just the first.
                        if (_ is Button button)
                        {
                            button.Clicked -= action;
                            return;
                        }
                    });
                    // This repeats the lookup above, so btn is the grid just placed in
                    // OptionButton.Content.
                    var btn = userChoice == DefaultOptionButtonsText.Edit?
                     (Grid)FuncTopToBottomOptionButtonsActions[userChoice](Unit.Default) :
                     (Grid)FuncTopTwoOptionButtonsActions[userChoice](Unit.Default);

                    // Each read of FuncBottomOptionButtonsActions builds a new dictionary and new
                    // button views, and only its handlers are used here. Method-group delegates
                    // compare by target and method, so the removals match handlers added on
                    // earlier choices.
                    var handlers = FuncBottomOptionButtonsActions.Values;
                    btn.Children.ForEach(_ =>
                    {
                        if (_ is Button button)
                        {
                            // Removing every option handler before adding keeps each button
                            // subscribed only to the current choice, at most once.
                            foreach (var (handler, _) in handlers)
                                button.Clicked -= handler;
                            button.Clicked += action;
                            return;
                        }
                    });
                    // A later quantity change resets this to empty.
                    oldUserChoice = userChoice;
                    UserChoiceCompleted?.Invoke(this, Unit.Default);
                }).DisposeWith(disposables);

            ViewModel.WhenAnyValue(x => x.IsOptionalSectionVisible)
                .Subscribe(_ =>
                {
                    // This applies the same type rule as the product subscription above, so the
                    // detailed product type never gets the stock-out styling.
                    if (ViewModel.StockCountInProgressedProduct is not ProductStockCountProductDetailsItemViewModel)
                        ApplyStockOutGroupStyle();
                })
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.RecommendedValues, v => v.ShelfMatrics.ItemsSource).DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.StockCountInProgressedProduct, v => v.ItemStockCount.ItemPopup).DisposeWith(disposables);

        }
        /// <summary>
        /// Raised with Unit.Default once a choice's buttons are rewired. It is a public field, so
        /// outside code can also replace or invoke it.
        /// </summary>
        public EventHandler<Unit> UserChoiceCompleted;

        /// <summary>
        /// Starts as the circular-corners icon and becomes the stock-out icon when quantity is zero
        /// or below or a choice is cleared.
        /// </summary>
        public Symbol StatusIconUrl { get; set; } = new("corners_circular.svg");

        /// <summary>
        /// Filled once in the constructor, and only read access is exposed.
        /// </summary>
        public Dictionary<string, Func<Unit, StockCountDetailsItemViewModel>> FuncFistHalfOptionButtonsActions { get; }

        /// <summary>
        /// Computed on every read, so each access calls GetHalfOptionButtons three times and
        /// GetFullOptionButtons four times and makes fresh views. Edit, Cancel and Check pair with
        /// the half panel, while OKEdit, Backorder, Correct and Damaged pair with the full one.
        /// </summary>
        public Dictionary<string, (EventHandler, View)> FuncBottomOptionButtonsActions =>
         new()
         {
             [DefaultOptionButtonsText.Edit] = (OnEditButtonClicked, ViewModel.GetHalfOptionButtons(ViewModel.StockCountInProgressedProduct)),

             [DefaultOptionButtonsText.Cancel] = (OnCancelButtonClicked, ViewModel.GetHalfOptionButtons(ViewModel.StockCountInProgressedProduct)),

             [DefaultOptionButtonsText.Check] = (OnCheckButtonClicked, ViewModel.GetHalfOptionButtons(ViewModel.StockCountInProgressedProduct)),

             [DefaultOptionButtonsText.OKEdit] = (OnOkEditButtonClicked, ViewModel.GetFullOptionButtons(ViewModel.StockCountInProgressedProduct)),

             [DefaultOptionButtonsText.Backorder] = (OnBackorderButtonClicked, ViewModel.GetFullOptionButtons(ViewModel.StockCountInProgressedProduct)),

             [DefaultOptionButtonsText.Correct] = (OnCorrectButtonClicked, ViewModel.GetFullOptionButtons(ViewModel.StockCountInProgressedProduct)),

             [DefaultOptionButtonsText.Damaged] = (OnDamagedButtonClicked, ViewModel.GetFullOptionButtons(ViewModel.StockCountInProgressedProduct)),
         };
        /// <summary>
        /// Rebuilt on each read, but it always returns the same named element.
        /// </summary>
        public Dictionary<string, Func<Unit, OnlyEditTopToBottomOptionButtons>> FuncTopToBottomOptionButtonsActions =>
            new()
            {
                [DefaultOptionButtonsText.Edit] = _ => OnlyEditTopToBottomOptionButtons,
            };
        public Dictionary<string, Func<Unit, OnlyCancelCheckTopTwoOptionButtons>> FuncTopTwoOptionButtonsActions =>
            new()
            {
                [DefaultOptionButtonsText.Cancel] = _ => OnlyCancelCheckTopTwoOptionButtons,

                [DefaultOptionButtonsText.Check] = _ => OnlyCancelCheckTopTwoOptionButtons
            };
        /// <summary>
        /// Example: a quantity of 0 or -2 goes to the Initial state with the stock-out icon, while
        /// a quantity of 5 in landscape goes to the state named Landscape with the circular icon.
        /// </summary>
        public void ApplyStockOutGroupStyle()
        {
            if (ViewModel.StockCountInProgressedProduct is null) return;
            if (ViewModel.StockCountInProgressedProduct.StockCountQuantity <= 0)
            {
                var _ = ContentOptionalShowVisualState.GoToStateAsync(AdaptiveOrientationState.Initial);
                StatusIconUrl = new("status_stockout.svg");
                return;
            }
            // The state name is the orientation enum value humanized in title case, so the visual
            // states must carry those names.
            ContentOptionalShowVisualState.GoToStateAsync((string)DeviceDisplay.MainDisplayInfo.Orientation.Humanize(LetterCasing.Title));
            StatusIconUrl = new("corners_circular.svg");
        }
    }
}
