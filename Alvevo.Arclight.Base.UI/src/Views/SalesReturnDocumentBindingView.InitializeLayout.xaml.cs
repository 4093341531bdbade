/*
 * Builds the view's whole layout in code: a header row, a search bar, and a list area whose list
 * and empty state share one grid row. Bindings fall into two groups. Commands on the close and
 * bypass buttons resolve against the view's binding context itself, while search, filter and list
 * bindings go through the selected view-model property under that context. The constructor builds
 * the layout but sets no binding context, so every binding stays unresolved until a context is
 * assigned from outside.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class SalesReturnDocumentBindingView : ContentView
    {
        /// <summary>
        /// Shared prefix for every nested binding path, so renaming the selected view-model
        /// property needs a change only here.
        /// </summary>
        private const string SelectedViewModelPath = "SelectedSalesReturnDocumentBindingViewModel";

        private ContentView This;
        private Entry SearchEntry;
        private SfButton ButtonFilter;

        public SalesReturnDocumentBindingView()
        {
            InitializeLayout();
        }

        private void InitializeLayout()
        {
            This = this;

            var closeButton = new SfButton();
            // This path has no prefix, so the command is looked up on the root binding context,
            // not on the selected view model.
            closeButton.SetBinding(SfButton.CommandProperty, "ToggleSalesReturnDocumentBindingBottomPopupCommand");

            var productNameLabel = new Label { VerticalOptions = LayoutOptions.Center };
            productNameLabel.SetBinding(Label.TextProperty, SelectedViewModelPath + ".CurrentProduct.ProductDisplayName");

            var headerByPassButton = new SfButton();
            headerByPassButton.SetBinding(SfButton.CommandProperty, "ByPassDocumentBindingCommand");
            // The "." path passes the whole binding context as the command parameter.
            headerByPassButton.SetBinding(SfButton.CommandParameterProperty, ".");

            // Auto columns keep both buttons at their natural width, and the star column gives the
            // product label all remaining width.
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            header.Children.Add(closeButton, 0, 0);
            header.Children.Add(productNameLabel, 1, 0);
            header.Children.Add(headerByPassButton, 2, 0);

            SearchEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // TwoWay, so each keystroke writes back into SearchText and the view model can also
            // clear or replace it.
            SearchEntry.SetBinding(Entry.TextProperty, SelectedViewModelPath + ".SearchText", BindingMode.TwoWay);

            var clearSearchButton = new SfButton();
            clearSearchButton.SetBinding(IsVisibleProperty, SelectedViewModelPath + ".IsClearSearchButtonVisible");
            clearSearchButton.SetBinding(SfButton.CommandProperty, SelectedViewModelPath + ".ClearSearchCommand");

            ButtonFilter = new SfButton();
            ButtonFilter.SetBinding(SfButton.CommandProperty, SelectedViewModelPath + ".ShowFilterCommand");

            var searchBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { SearchEntry, clearSearchButton, ButtonFilter }
            };

            var listView = new SfListView { VerticalOptions = LayoutOptions.FillAndExpand };
            listView.SetBinding(SfListView.ItemsSourceProperty, SelectedViewModelPath + ".ObservableItemsForCatalogPage", BindingMode.TwoWay);
            // The converter inverts the same flag that drives emptyView, so exactly one of the
            // list and the empty view is visible. For example, an empty flag of true hides the
            // list and shows the bypass button.
            listView.SetBinding(IsVisibleProperty, new Binding(SelectedViewModelPath + ".IsObservableItemsForCatalogPageEmpty", converter: new InvertedBoolConverter()));

            var emptyByPassButton = new SfButton();
            emptyByPassButton.SetBinding(SfButton.CommandProperty, "ByPassDocumentBindingCommand");
            emptyByPassButton.SetBinding(SfButton.CommandParameterProperty, ".");

            var emptyView = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Children = { emptyByPassButton }
            };
            emptyView.SetBinding(IsVisibleProperty, SelectedViewModelPath + ".IsObservableItemsForCatalogPageEmpty");

            var content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            content.Children.Add(header, 0, 0);
            content.Children.Add(searchBar, 0, 1);
            content.Children.Add(listView, 0, 2);
            // Both views sit in row 2 and overlap there, so only their bound visibility decides
            // which one shows.
            content.Children.Add(emptyView, 0, 2);

            Content = content;
        }
    }
}
