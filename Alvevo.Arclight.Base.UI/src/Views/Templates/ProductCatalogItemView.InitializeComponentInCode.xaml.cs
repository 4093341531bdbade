/*
 * Builds this view's layout in code: a header, a search box bound to FinishGood search text, and
 * location and batch lists that the editing flags show or hide.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.DataTemplateSelectors;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class ProductCatalogItemView : ContentView
    {
        /// <summary>
        /// Resources are added first because the lists later read "selectLocationTemplate" and
        /// "refreshViewStyle" back from Resources by key.
        /// </summary>
        private void InitializeComponent()
        {
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

            This = this;

            this.Resources.Add("selectLocationTemplate", new DataTemplate(() => new ProductHUListTemplate()));
            var refreshViewStyle = new Style(typeof(RefreshView))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = RefreshView.CommandProperty,
                        Value = new Binding
                        {
                            Source=this,
                            Path="FinishGood.ReloadCommand"
                        }
                    },
                    new Setter
                    {
                        Property = RefreshView.IsRefreshingProperty,
                        Value = new Binding
                        {
                            Source=this,
                            Path="FinishGood.IsRefreshing"
                        }
                    },
                    new Setter
                    {
                        Property = RefreshView.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    },
                    new Setter
                    {
                        Property = RefreshView.VerticalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    }
                }
            };
            this.Resources.Add("refreshViewStyle", refreshViewStyle);
            this.Resources.Add("ProductTemplate", new DataTemplate(() =>
            {
                var loadMoreLabel = new Label
                {
                    Style = Device.RuntimePlatform == Device.iOS ? null : (Style)Application.Current.Resources["IconFontArclight"],
                    Text = "\uE875",
                    AutomationId = "boLoadMore",
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                var loadMoreTap = new TapGestureRecognizer();
                loadMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FinishGood.LoadMoreCommand", source: this));
                loadMoreLabel.GestureRecognizers.Add(loadMoreTap);
                return new StackLayout()
                {
                    Spacing = 0,
                    Margin = new Thickness(0),
                    Children =
                    {
                        new Grid()
                        {
                            Style = (Style)Application.Current.Resources["ContentGrid"],
                            Children = { loadMoreLabel }
                        }
                    }
                };
            }));

            var backLabel = new Label
            {
                AutomationId = "btnTapBack",
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["IconFontArclight"],
                Text = "\uE85B"
            };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FinishGood.CloseEditLocationCommand", source: this));
            backLabel.GestureRecognizers.Add(backTap);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
                Padding = new Thickness(0),
                Style = (Style)Application.Current.Resources["LabelSecondary"],
                Text = Translate("SelectLocationAndBatch")
            };
            var titleTap = new TapGestureRecognizer();
            titleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FinishGood.CloseEditLocationCommand", source: this));
            titleLabel.GestureRecognizers.Add(titleTap);

            var headerGrid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 35 },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }
            };
            headerGrid.Children.Add(backLabel, 0, 0);
            headerGrid.Children.Add(titleLabel, 1, 0);

            var clearSearchLabel = new Label
            {
                AutomationId = "btnClearSearch",
                FontSize = 12,
                IsVisible = false,
                Style = (Style)Application.Current.Resources["IconFontArclight"],
                Text = "\uE85D"
            };
            var clearSearchTap = new TapGestureRecognizer();
            clearSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FinishGood.ClearRawMaterialPopupSearchCommand", source: this));
            clearSearchLabel.GestureRecognizers.Add(clearSearchTap);

            var barcodeScannerLabel = new Label
            {
                IsVisible = false,
                AutomationId = "btnBarcodeScanner",
                Style = (Style)Application.Current.Resources["IconFontArclight"],
                Text = "\uE813"
            };

            var trailingGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 35 },
                    new ColumnDefinition { Width = 35 }
                },
                ColumnSpacing = 0,
                WidthRequest = 80
            };
            trailingGrid.Children.Add(clearSearchLabel, 0, 0);
            trailingGrid.Children.Add(barcodeScannerLabel, 1, 0);

            var searchEntry = new Entry
            {
                AutomationId = "entrySearchBar",
                Placeholder = Translate("Search"),
                ReturnType = ReturnType.Search
            };
            searchEntry.SetBinding(Entry.TextProperty, new Binding("FinishGood.RawMaterialMetaSearchText", source: this));

            var searchLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(-16, 0),
                Children =
                {
                    new SfBorder
                    {
                        Style = (Style)Application.Current.Resources["SFBorderSearchbar"],
                        Content = new SfTextInputLayout
                        {
                            Style = (Style)Application.Current.Resources["InputLayoutSearch"],
                            LeadingView = new Label
                            {
                                Style = (Style)Application.Current.Resources["LabelSearchbarIcon"]
                            },
                            TrailingView = trailingGrid,
                            InputView = searchEntry
                        }
                    }
                }
            };

            var suggestionList = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 2),
                IsVisible = false
            };
            BindableLayout.SetItemTemplate(suggestionList, new DataTemplate(() =>
            {
                var itemLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelSecondary"]
                };
                var itemTap = new TapGestureRecognizer();
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "BindingContext.ItemSelectedCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BindableLayout))));
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(Binding.SelfPath));
                itemLabel.GestureRecognizers.Add(itemTap);
                return itemLabel;
            }));
            var suggestionContainer = new StackLayout
            {
                IsVisible = true,
                Children = { suggestionList }
            };

            orderListView = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                AutomationId = "textOrderItems",
                BackgroundColor = Color.White,
                IsScrollBarVisible = true,
                ItemTemplate = (DataTemplate)this.Resources["selectLocationTemplate"],
                SelectionBackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None,
                LoadMoreTemplate = new DataTemplate(() => new LoadMoreProductHUView())
            };
            orderListView.SetBinding(SfListView.ItemsSourceProperty, new Binding("FinishGood.FilteredRawMaterialLocationList", source: this));
            orderListView.ScrollStateChanged += this.listView_ScrollStateChanged;
            orderListView.Behaviors.Add(new SfListViewAnimationBehavior());
            var orderListRefreshView = new RefreshView
            {
                Style = (Style)this.Resources["refreshViewStyle"],
                Content = orderListView
            };
            orderListRefreshView.SetBinding(RefreshView.IsVisibleProperty, new Binding("FinishGood.IsEditingLocation", source: this));

            batchList = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                AutomationId = "textOrderItems",
                BackgroundColor = Color.White,
                IsScrollBarVisible = true,
                ItemTemplate = (DataTemplate)this.Resources["selectLocationTemplate"],
                SelectionBackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None,
                LoadMoreTemplate = new DataTemplate(() => new LoadMoreProductHUView())
            };
            batchList.SetBinding(SfListView.ItemsSourceProperty, new Binding("FinishGood.FilteredRawMaterialBatchList", source: this));
            batchList.ScrollStateChanged += this.listView_ScrollStateChanged;
            batchList.Behaviors.Add(new SfListViewAnimationBehavior());
            var batchListRefreshView = new RefreshView
            {
                Style = (Style)this.Resources["refreshViewStyle"],
                Content = batchList
            };
            batchListRefreshView.SetBinding(RefreshView.IsVisibleProperty, new Binding("FinishGood.IsEditingBatch", source: this));

            var addButton = new SfButton
            {
                CornerRadius = new Thickness(50),
                HeightRequest = -1,
                Style = (Style)Application.Current.Resources["MainButton"],
                Text = Translate("Add"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            var addLayout = new StackLayout
            {
                Padding = new Thickness(16),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.End,
                Children =
                {
                    new BoxView
                    {
                        Margin = new Thickness(-16, -16, -16, 8),
                        Style = (Style)Application.Current.Resources["Separator"]
                    },
                    addButton
                }
            };

            Content = new StackLayout()
            {
                Spacing = 0,
                Margin = new Thickness(0),
                Children =
                {
                    headerGrid,
                    new BoxView
                    {
                        Style = (Style)Application.Current.Resources["Separator"],
                        Margin = new Thickness(0, 8)
                    },
                    searchLayout,
                    suggestionContainer,
                    orderListRefreshView,
                    batchListRefreshView,
                    addLayout
                }
            };
        }
    }
}
