/*
 * Builds the history view's layout in code: a header row with a close icon and title, a search
 * bar, and a list whose commands and data bind to this control's own properties.
 */
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class ProductCentricView : ContentView
    {
        /// <summary>
        /// The item template must be added to Resources before the list view reads it by key
        /// further down.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid();
            var headerLayout = new StackLayout();
            var closeLabel = new Label();
            var titleLabel = new Label();
            var searchBorder = new SfBorder();
            var searchInputLayout = new SfTextInputLayout();
            var searchIconLabel = new Label();
            var clearSearchLabel = new Label();
            var clearSearchTap = new TapGestureRecognizer();
            var entry = new Entry();
            var listView = new SfListView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ThisControl", this);
            if (StyleId == null)
            {
                StyleId = "ThisControl";
            }
            nameScope.RegisterName("searchEntry", entry);
            if (entry.StyleId == null)
            {
                entry.StyleId = "searchEntry";
            }
            ThisControl = this;
            searchEntry = entry;

            Resources.Add("itemTemplate", new DataTemplate(LoadItemTemplate));

            grid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, auto, *"));

            headerLayout.Orientation = StackOrientation.Horizontal;

            Grid.SetColumn(closeLabel, 0);
            closeLabel.SetBinding(TouchEffect.CommandProperty, new Binding("CancelCommand", source: this));
            TouchEffect.SetNativeAnimation(closeLabel, true);
            TouchEffect.SetNativeAnimationColor(closeLabel, (Color)Application.Current.Resources["RippleColor"]);
            closeLabel.Style = (Style)Application.Current.Resources["IconFontArclight"];
            closeLabel.Text = "\uE85D";
            headerLayout.Children.Add(closeLabel);

            titleLabel.FontSize = 14;
            titleLabel.Style = (Style)Application.Current.Resources["LabelMain"];
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title", source: this));
            titleLabel.VerticalOptions = LayoutOptions.Center;
            headerLayout.Children.Add(titleLabel);
            grid.Children.Add(headerLayout);

            Grid.SetRow(searchBorder, 1);
            searchBorder.Margin = new Thickness(0);
            searchBorder.Style = (Style)Application.Current.Resources["SFBorderSearchbar"];

            searchInputLayout.Style = (Style)Application.Current.Resources["InputLayoutSearch"];

            searchIconLabel.Style = (Style)Application.Current.Resources["LabelSearchbarIcon"];
            searchInputLayout.LeadingView = searchIconLabel;

            clearSearchLabel.FontSize = 12;
            clearSearchLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchText", source: this, converter: (IValueConverter)Application.Current.Resources["StringToVisibilityConverter"]));
            clearSearchLabel.Style = (Style)Application.Current.Resources["IconFontArclight"];
            clearSearchLabel.Text = "\uE85D";
            clearSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearSearchCommand", source: this));
            clearSearchLabel.GestureRecognizers.Add(clearSearchTap);
            searchInputLayout.TrailingView = clearSearchLabel;

            entry.AutomationId = "entrySearchBar";
            entry.Placeholder = (string)new TranslateExtension { Text = "Search" }.ProvideValue(null);
            entry.SetBinding(Entry.ReturnCommandProperty, new Binding("SearchCommand", source: this));
            entry.ReturnType = ReturnType.Search;
            entry.SetBinding(Entry.TextProperty, new Binding("SearchText", source: this));
            searchInputLayout.InputView = entry;
            searchBorder.Content = searchInputLayout;
            grid.Children.Add(searchBorder);

            Grid.SetRow(listView, 2);
            listView.AutoFitMode = AutoFitMode.Height;
            listView.AutomationId = "productCentricViewList";
            listView.BackgroundColor = Color.White;
            listView.IsScrollBarVisible = true;
            listView.ItemTemplate = (DataTemplate)Resources["itemTemplate"];
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("LineItems", source: this));
            listView.SelectionBackgroundColor = Color.Transparent;
            listView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
            listView.SetBinding(SfListView.TapCommandProperty, new Binding("TappedCommand", source: this));
            listView.Behaviors.Add(new SfListViewAnimationBehavior());
            grid.Children.Add(listView);

            Content = grid;
        }
    }
}
