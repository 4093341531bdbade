/*
 * Builds a sales-return binding panel in code, with a header holding toggle and bypass actions, a
 * hidden search row, and a catalog list that swaps with an empty-state block. The controls bind to
 * the inherited binding context, and their styles and texts come from application resources.
 */
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Svg.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnDocumentBindingView : ContentView
    {
        public SalesReturnDocumentBindingView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var toggleIcon = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = FindResource<Style>("IconFontArclight"),
                Text = "\uE85D"
            };
            Grid.SetColumn(toggleIcon, 0);
            var toggleTap = new TapGestureRecognizer();
            toggleTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleSalesReturnDocumentBindingBottomPopupCommand");
            toggleIcon.GestureRecognizers.Add(toggleTap);

            var productNameLabel = new Label
            {
                AutomationId = "textProductNameFromDocumentBinding",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 14,
                Style = FindResource<Style>("LabelSecondaryBold")
            };
            Grid.SetColumn(productNameLabel, 1);
            productNameLabel.SetBinding(Label.TextProperty, "SelectedSalesReturnDocumentBindingViewModel.CurrentProduct.ProductDisplayName");

            var bypassLabel = new Label
            {
                AutomationId = "textButtonBypassDocumentBinding",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 14
            };
            Grid.SetColumn(bypassLabel, 2);
            bypassLabel.SetDynamicResource(Label.TextColorProperty, "DangerColor");
            bypassLabel.Style = FindResource<Style>("LabelSecondaryBold");
            bypassLabel.Text = Translate("BypassBinding");
            var bypassTap = new TapGestureRecognizer();
            bypassTap.SetBinding(TapGestureRecognizer.CommandProperty, "ByPassDocumentBindingCommand");
            bypassTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            bypassLabel.GestureRecognizers.Add(bypassTap);

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            headerGrid.Children.Add(toggleIcon);
            headerGrid.Children.Add(productNameLabel);
            headerGrid.Children.Add(bypassLabel);

            var separator = new BoxView
            {
                Style = FindResource<Style>("Separator"),
                Margin = new Thickness(0, 16)
            };

            var searchIcon = new Label
            {
                Style = FindResource<Style>("LabelSearchbarIcon")
            };

            var clearSearchLabel = new Label
            {
                FontSize = 12
            };
            clearSearchLabel.SetBinding(VisualElement.IsVisibleProperty, "SelectedSalesReturnDocumentBindingViewModel.IsClearSearchButtonVisible");
            clearSearchLabel.Style = FindResource<Style>("IconFontArclight");
            clearSearchLabel.Text = "\uE85D";
            var clearSearchTap = new TapGestureRecognizer();
            clearSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.ClearSearchCommand", BindingMode.OneTime));
            clearSearchLabel.GestureRecognizers.Add(clearSearchTap);

            SearchEntry = new Entry
            {
                Placeholder = Translate("Search")
            };
            SearchEntry.SetBinding(Entry.TextProperty, "SelectedSalesReturnDocumentBindingViewModel.SearchText");

            var searchInputLayout = new SfTextInputLayout
            {
                AutomationId = "entryCatalogSearchBar",
                Style = FindResource<Style>("InputLayoutSearch"),
                LeadingView = searchIcon,
                TrailingView = clearSearchLabel,
                InputView = SearchEntry
            };

            var searchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            searchLayout.Children.Add(searchInputLayout);

            var searchBorder = new SfBorder
            {
                Margin = new Thickness(0),
                Style = FindResource<Style>("SFBorderSearchbar"),
                Content = searchLayout
            };

            ButtonFilter = new SfButton();
            Grid.SetColumn(ButtonFilter, 1);
            ButtonFilter.SetBinding(SfButton.CommandProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.ShowFilterCommand", BindingMode.OneTime));
            ButtonFilter.Style = FindResource<Style>("ButtonSBUtility");
            ButtonFilter.Text = "\uE86B";
            ButtonFilter.WidthRequest = 35;

            var searchGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Style = FindResource<Style>("BaseGrid"),
                Margin = new Thickness(0, 8),
                IsEnabled = false,
                IsVisible = false
            };
            searchGrid.Children.Add(searchBorder);
            searchGrid.Children.Add(ButtonFilter);

            var listView = new SfListView
            {
                Margin = new Thickness(-16, 0),
                AutoFitMode = AutoFitMode.Height,
                HeightRequest = 550,
                AutomationId = "listViewSearchList",
                SelectionBackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(LoadItemTemplate)
            };
            listView.SetBinding(SfListView.ItemsSourceProperty, "SelectedSalesReturnDocumentBindingViewModel.ObservableItemsForCatalogPage");
            listView.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.IsObservableItemsForCatalogPageEmpty", converter: FindResource<IValueConverter>("InverseBoolConverter")));

            var noDataImage = new SvgCachedImage
            {
                Margin = FindResource<Thickness>("SpacingSize"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.bo_nodata.svg"),
                WidthRequest = 250
            };

            var noDataLabel = new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = FindResource<Style>("LabelMain"),
                Text = Translate("NoDataFound"),
                VerticalOptions = LayoutOptions.Start
            };

            var returnManuallyLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = FindResource<Style>("LabelSecondary"),
                Text = Translate("YouCanReturnItemManually"),
                VerticalOptions = LayoutOptions.Start
            };

            var bypassButton = new SfButton
            {
                AutomationId = "buttonBypassDocumentBinding",
                Margin = new Thickness(0, 8, 0, 0),
                TextColor = Color.White
            };
            bypassButton.SetDynamicResource(SfButton.BackgroundColorProperty, "DangerColor");
            bypassButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30));
            bypassButton.SetBinding(SfButton.CommandProperty, "ByPassDocumentBindingCommand");
            bypassButton.SetBinding(SfButton.CommandParameterProperty, ".");
            bypassButton.Text = Translate("BypassBinding");
            bypassButton.Style = FindResource<Style>("ButtonDanger");

            var emptyStateLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 400
            };
            emptyStateLayout.SetBinding(VisualElement.IsVisibleProperty, "SelectedSalesReturnDocumentBindingViewModel.IsObservableItemsForCatalogPageEmpty");
            emptyStateLayout.Children.Add(noDataImage);
            emptyStateLayout.Children.Add(noDataLabel);
            emptyStateLayout.Children.Add(returnManuallyLabel);
            emptyStateLayout.Children.Add(bypassButton);

            var rootLayout = new StackLayout
            {
                Spacing = 0
            };
            rootLayout.Children.Add(headerGrid);
            rootLayout.Children.Add(separator);
            rootLayout.Children.Add(searchGrid);
            rootLayout.Children.Add(listView);
            rootLayout.Children.Add(emptyStateLayout);

            nameScope.RegisterName("This", this);
            if (StyleId == null)
            {
                StyleId = "This";
            }
            nameScope.RegisterName("SearchEntry", SearchEntry);
            if (SearchEntry.StyleId == null)
            {
                SearchEntry.StyleId = "SearchEntry";
            }
            nameScope.RegisterName("ButtonFilter", ButtonFilter);
            if (ButtonFilter.StyleId == null)
            {
                ButtonFilter.StyleId = "ButtonFilter";
            }
            This = this;

            Content = rootLayout;
        }

        private static T FindResource<T>(string key)
        {
            // A missing key, or a value of another type, throws instead of returning a default.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string text)
        {
            return (string)new TranslateExtension { Text = text }.ProvideValue(null);
        }
    }
}
