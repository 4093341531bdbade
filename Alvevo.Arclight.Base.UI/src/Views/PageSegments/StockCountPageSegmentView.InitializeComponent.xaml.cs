/*
 * Builds the stock count segment in code: a title, the supplier logo and name, a search row and a
 * pull-to-refresh list, each bound by property name to the binding context.
 */
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Syncfusion.ListView.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class StockCountPageSegmentView : ContentView
    {
        private Entry searchEntry;

        public bool HideBackButton { get => (bool)GetValue(HideBackButtonProperty); set => SetValue(HideBackButtonProperty, value); }

        /// <summary>
        /// TwoWay is the default mode, so a binding to this property writes changes back to its
        /// source unless that binding sets its own mode.
        /// </summary>
        public static readonly BindableProperty HideBackButtonProperty = BindableProperty.Create(nameof(HideBackButton), typeof(bool), typeof(StockCountPageSegmentView), default(bool), BindingMode.TwoWay);

        /// <summary>
        /// Builds the layout in code. The refresh view and list both bind to HasItems, so with no
        /// items only the header and search row show.
        /// </summary>
        private void InitializeComponent()
        {
            var titleLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };
            titleLabel.SetBinding(Label.TextProperty, nameof(StockCountViewModel.TabTitle));

            var supplierNameLabel = new Label { VerticalOptions = LayoutOptions.Center };
            supplierNameLabel.SetBinding(Label.TextProperty, nameof(StockCountViewModel.CurrentSupplierName));

            var supplierLogoImage = new Image { WidthRequest = 32, HeightRequest = 32 };
            supplierLogoImage.SetBinding(Image.SourceProperty, nameof(StockCountViewModel.CurrentSupplierLogoUrl));

            var clearSearchButton = new Button { Text = "Clear" };
            clearSearchButton.SetBinding(IsVisibleProperty, nameof(StockCountViewModel.IsClearSearchButtonVisible));
            clearSearchButton.SetBinding(Button.CommandProperty, nameof(StockCountViewModel.ClearSearchCommand));

            searchEntry = new Entry { Placeholder = "Search", HorizontalOptions = LayoutOptions.FillAndExpand };
            searchEntry.SetBinding(Entry.ReturnCommandProperty, nameof(StockCountViewModel.SearchCommand));
            searchEntry.SetBinding(Entry.TextProperty, nameof(StockCountViewModel.SearchText), BindingMode.TwoWay);

            var refreshView = new RefreshView { VerticalOptions = LayoutOptions.FillAndExpand };
            refreshView.SetBinding(IsVisibleProperty, nameof(StockCountViewModel.HasItems));
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(StockCountViewModel.ReloadCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(StockCountViewModel.IsRefreshing), BindingMode.TwoWay);

            var listView = new SfListView();
            listView.SetBinding(IsVisibleProperty, nameof(StockCountViewModel.HasItems));
            listView.SetBinding(SfListView.ItemsSourceProperty, nameof(StockCountViewModel.Items), BindingMode.TwoWay);
            listView.SetBinding(SfListView.TapCommandProperty, nameof(StockCountViewModel.SelectItemCommand));
            listView.SetBinding(SfListView.IsBusyProperty, nameof(StockCountViewModel.IsBusy), BindingMode.TwoWay);
            listView.ItemTemplate = new DataTemplate(new em { parentValues = new object[] { this } }.LoadDataTemplate);

            refreshView.Content = listView;

            Content = new StackLayout
            {
                Children =
                {
                    titleLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { supplierLogoImage, supplierNameLabel }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { searchEntry, clearSearchButton }
                    },
                    refreshView
                }
            };
        }
    }
}
