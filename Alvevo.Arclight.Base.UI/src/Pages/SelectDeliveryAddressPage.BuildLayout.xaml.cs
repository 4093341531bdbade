/*
 * Builds a delivery-address selection page in code and keeps it in sync with its view model in
 * both directions. The constructor calls BuildLayout, which creates a title label, a "+" toolbar
 * item, a search entry with a stopped-typing behavior, a clear button and a list view, and stacks
 * them. BuildBindings then pushes view-model values into those controls through WhenAnyValue
 * subscriptions. It also pushes entry text and list selection back through event observables.
 * Every subscription is added to the page's disposables, and each one reads a control field, so
 * BuildLayout must have run first.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
	using System;
	using System.Linq;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using ReactiveUI;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Alvevo.Arclight.Base.Core.ViewModels;
	using Alvevo.Arclight.Base.Core.ItemViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDeliveryAddressPage : BaseContentPage<SelectDeliveryAddressViewModel>
    {
        /// <summary>
        /// Holds a reference to the page itself, typed as its base page class; BuildLayout assigns
        /// it.
        /// </summary>
        private BaseContentPage<SelectDeliveryAddressViewModel> This;
        private global::Syncfusion.ListView.XForms.SfListView SelectDeliveryAddressListView;
        private Label TitleLabel;
        private ToolbarItem AddShippingAddressToolbarItem;
        private Entry SearchEntry;
        private Button ClearSearchButton;
        private global::Xamarin.CommunityToolkit.Behaviors.UserStoppedTypingBehavior SearchStoppedTypingBehavior;

        /// <summary>
        /// Creates each control and stores it in its field before any binding runs, since every
        /// subscription in BuildBindings reads these fields.
        /// </summary>
        private void BuildLayout()
        {
            This = this;

            TitleLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            // The label takes the place of the default navigation bar title; BuildBindings fills
            // its text from ViewModel.Title.
            NavigationPage.SetTitleView(this, TitleLabel);

            AddShippingAddressToolbarItem = new ToolbarItem { Text = "+" };
            ToolbarItems.Add(AddShippingAddressToolbarItem);

            SearchStoppedTypingBehavior = new global::Xamarin.CommunityToolkit.Behaviors.UserStoppedTypingBehavior();
            SearchEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // Attaching the behavior to the entry makes it watch that entry's typing; its command,
            // parameter and threshold are assigned later in BuildBindings.
            SearchEntry.Behaviors.Add(SearchStoppedTypingBehavior);

            ClearSearchButton = new Button { Text = "✕" };

            SelectDeliveryAddressListView = new global::Syncfusion.ListView.XForms.SfListView { VerticalOptions = LayoutOptions.FillAndExpand };

            // A horizontal row holds the entry, which expands to fill the width, and the clear
            // button at its natural width; the list sits below and takes the remaining height.
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { SearchEntry, ClearSearchButton }
                    },
                    SelectDeliveryAddressListView
                }
            };
        }
    }

    public partial class SelectDeliveryAddressPage
    {
        public SelectDeliveryAddressPage()
            : base() {
            BuildLayout();
        }

        /// <summary>
        /// The page's BindingContext is set to the view model before the base call, so any
        /// Xamarin.Forms bindings on the page resolve against it.
        /// </summary>
        protected override void BuildBindings(Xamarin.Forms.View view) {
            BindingContext = ViewModel;
            base.BuildBindings(view);

            #region ViewModel.Title
            // WhenAnyValue emits the current value on subscribe and again on each change, so the
            // page title is set at once rather than only after the first change.
            ViewModel
                .WhenAnyValue(v => v.Title)
                .Subscribe(value => this.Title = value)
                .DisposeWith(this.disposables);

            // The emitted title is discarded: the chain switches to the TitleLabel field, drops it
            // if null, and reads ViewModel.Title again when setting the text.
            ViewModel
                .WhenAnyValue(v => v.Title)
                .Select(v => TitleLabel as object)
                .Select(v => v as Xamarin.Forms.Label)
                .Where(v => v != null)
                .Subscribe(v => v.Text = ViewModel.Title)
                .DisposeWith(this.disposables);
            #endregion ViewModel.Title

            #region ViewModel.AddShippingAddressCommand
            ViewModel
                .WhenAnyValue(v => v.AddShippingAddressCommand)
                .Select(v => AddShippingAddressToolbarItem as object)
                .Select(v => v as Xamarin.Forms.MenuItem)
                .Where(v => v != null)
                .Subscribe(v => v.Command = ViewModel.AddShippingAddressCommand)
                .DisposeWith(this.disposables);
            #endregion ViewModel.AddShippingAddressCommand

            #region ViewModel.CanAddShippingAddress
            // The toolbar item's enabled state follows CanAddShippingAddress whenever that value
            // changes.
            ViewModel
                .WhenAnyValue(v => v.CanAddShippingAddress)
                .Select(v => AddShippingAddressToolbarItem as object)
                .Select(v => v as Xamarin.Forms.MenuItem)
                .Where(v => v != null)
                .Subscribe(v => v.IsEnabled = ViewModel.CanAddShippingAddress)
                .DisposeWith(this.disposables);
            #endregion ViewModel.CanAddShippingAddress

            #region ViewModel.ClearSearchCommand
            ViewModel
                .WhenAnyValue(v => v.ClearSearchCommand)
                .Select(v => ClearSearchButton as object)
                .Select(v => v as Xamarin.Forms.Button)
                .Where(v => v != null)
                .Subscribe(v => v.Command = ViewModel.ClearSearchCommand)
                .DisposeWith(this.disposables);
            #endregion ViewModel.ClearSearchCommand

            #region ViewModel.SearchText
            // A null SearchText is shown as an empty entry rather than passed through as null.
            ViewModel
                .WhenAnyValue(v => v.SearchText)
                .Select(v => SearchEntry as object)
                .Select(v => v as Xamarin.Forms.InputView)
                .Where(v => v != null)
                .Subscribe(v => v.Text = ViewModel.SearchText ?? "")
                .DisposeWith(this.disposables);

            // Typing flows back into SearchText, whose change then writes that value to the entry
            // through the subscription above, so the two form a round trip.
            Observable
                .FromEventPattern<Xamarin.Forms.TextChangedEventArgs>(h => SearchEntry.TextChanged += h, h => SearchEntry.TextChanged -= h)
                .Subscribe(e => ViewModel.SearchText = e.EventArgs.NewTextValue)
                .DisposeWith(this.disposables);
            #endregion ViewModel.SearchText

            #region ViewModel.SearchTextBoxPlaceHolder
            ViewModel
                .WhenAnyValue(v => v.SearchTextBoxPlaceHolder)
                .Select(v => SearchEntry as object)
                .Select(v => v as Xamarin.Forms.Entry)
                .Where(v => v != null)
                .Subscribe(v => v.Placeholder = ViewModel.SearchTextBoxPlaceHolder)
                .DisposeWith(this.disposables);
            #endregion ViewModel.SearchTextBoxPlaceHolder

            #region ViewModel.SearchText
            // Keeping CommandParameter equal to the latest SearchText means that when the behavior
            // fires after the pause, SearchCommand receives the current text.
            ViewModel
                .WhenAnyValue(v => v.SearchText)
                .Select(v => SearchStoppedTypingBehavior as object)
                .Select(v => v as global::Xamarin.CommunityToolkit.Behaviors.UserStoppedTypingBehavior)
                .Where(v => v != null)
                .Subscribe(v => v.CommandParameter = ViewModel.SearchText)
                .DisposeWith(this.disposables);
            #endregion ViewModel.SearchText

            #region ViewModel.SearchCommand
            ViewModel
                .WhenAnyValue(v => v.SearchCommand)
                .Select(v => SearchStoppedTypingBehavior as object)
                .Select(v => v as global::Xamarin.CommunityToolkit.Behaviors.UserStoppedTypingBehavior)
                .Where(v => v != null)
                .Subscribe(v => v.Command = ViewModel.SearchCommand)
                .DisposeWith(this.disposables);
            #endregion ViewModel.SearchCommand

            #region ViewModel.StoppedTypingTimeThreshold
            // The pause length comes from the view model, so it can change at run time without
            // rebuilding the behavior.
            ViewModel
                .WhenAnyValue(v => v.StoppedTypingTimeThreshold)
                .Select(v => SearchStoppedTypingBehavior as object)
                .Select(v => v as global::Xamarin.CommunityToolkit.Behaviors.UserStoppedTypingBehavior)
                .Where(v => v != null)
                .Subscribe(v => v.StoppedTypingTimeThreshold = ViewModel.StoppedTypingTimeThreshold)
                .DisposeWith(this.disposables);
            #endregion ViewModel.StoppedTypingTimeThreshold

            #region ViewModel.Items

            // Only replacing the Items object reassigns ItemsSource; adding or removing entries
            // inside the same collection does not trigger this subscription.
            ViewModel
                .WhenAnyValue(v => v.Items)

                .Select(v => SelectDeliveryAddressListView as object)
                .Select(v => v as global::Syncfusion.ListView.XForms.SfListView)
                .Where(v => v != null)
                .Subscribe(v => { v.ItemsSource = ViewModel.Items; })
                .DisposeWith(this.disposables);

            #endregion ViewModel.Items

            #region ViewModel.SelectedAddressItem

            // Selection is two-way: this direction copies SelectedAddressItem into the list's
            // SelectedItem.
            ViewModel
                .WhenAnyValue(v => v.SelectedAddressItem)
                .Select(v => SelectDeliveryAddressListView as object)
                .Select(v => v as global::Syncfusion.ListView.XForms.SfListView)
                .Where(v => v != null)
                .Subscribe(v => v.SelectedItem = ViewModel.SelectedAddressItem)
                .DisposeWith(this.disposables);

            // The list's selection is written back to the view model; the "as" cast yields null
            // when nothing is selected or the item is not a DeliveryAddressItemViewModel.
            Observable
                .FromEventPattern<global::Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs>(h => SelectDeliveryAddressListView.SelectionChanged += h, h => SelectDeliveryAddressListView.SelectionChanged -= h)
                .Subscribe(e => ViewModel.SelectedAddressItem = SelectDeliveryAddressListView.SelectedItem as DeliveryAddressItemViewModel)
                .DisposeWith(this.disposables);

            #endregion ViewModel.SelectedAddressItem

            #region ViewModel.SelectDeliveryAddressCommand
            // A tap on a list item runs SelectDeliveryAddressCommand, which is reassigned if the
            // view model replaces the command.
            ViewModel
                .WhenAnyValue(v => v.SelectDeliveryAddressCommand)
                .Select(v => SelectDeliveryAddressListView as object)
                .Select(v => v as global::Syncfusion.ListView.XForms.SfListView)
                .Where(v => v != null)
                .Subscribe(v => v.TapCommand = ViewModel.SelectDeliveryAddressCommand)
                .DisposeWith(this.disposables);
            #endregion ViewModel.SelectDeliveryAddressCommand
            // AfterBindings runs only once every subscription above is in place.
            AfterBindings();
        }
    }
}
