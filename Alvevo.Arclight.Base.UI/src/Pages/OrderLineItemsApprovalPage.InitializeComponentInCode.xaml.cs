/*
 * Builds the page in code: a top bar and a bottom customer details panel bound to
 * BindingContext.DataContext, and a four-row grid holding a busy bar, a search entry, the line
 * item list and a confirm button.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderLineItemsApprovalPage : BaseContentPage<OrderLineItemsApprovalViewModel>
    {
        private OrderLineItemsApprovalPage This;
        private Entry SearchEntry;

        private void InitializeComponent()
        {
            SearchEntry = new Entry();

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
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
            This = this;

            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(IsPopupVisibleProperty, "IsPopupVisible");
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            Resources.Add("OrderItemTemplate", new DataTemplate(LoadLineItemTemplate));

            // Top bar
            var topBar = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
                },
                RowSpacing = 0d
            };
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            var titleLabel = new Label { Style = (Style)GetStaticResource("HeaderTitleLeft") };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            topBar.Children.Add(titleLabel);

            var customerSummary = new CustomerSummary { AutomationId = "btnViewCustomerSummary" };
            Grid.SetColumn(customerSummary, 1);
            customerSummary.SetBinding(CustomerSummary.SelectedUserItemViewModelProperty, "SelectedUser");
            customerSummary.SetBinding(CustomerSummary.ShowDetailsCommandProperty, "ShowUserDetailsCommand");
            topBar.Children.Add(customerSummary);

            SetValue(TopBarContentProperty, topBar);

            // Page content
            var contentGrid = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("GreyBaseBackground"),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0d
            };

            var busyIndicator = new SfLinearProgressBar { InputTransparent = true };
            Grid.SetRow(busyIndicator, 0);
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            contentGrid.Children.Add(busyIndicator);

            // Search bar
            var searchGrid = new Grid();
            Grid.SetRow(searchGrid, 1);
            searchGrid.Style = (Style)GetStaticResource("BaseGrid");

            var searchBorder = new SfBorder { Margin = new Thickness(16d, 8d) };
            searchBorder.SetValue(SfBorder.BackgroundColorProperty, Color.White);
            searchBorder.Style = (Style)GetStaticResource("SFBorderSearchbar");

            var searchStack = new StackLayout
            {
                Margin = new Thickness(2d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };

            var searchInputLayout = new SfTextInputLayout { AutomationId = "entryCatalogSearchBar" };
            searchInputLayout.Style = (Style)GetStaticResource("InputLayoutSearch");

            var searchIcon = new Label { Style = (Style)GetStaticResource("LabelSearchbarIcon") };
            var searchTap = new TapGestureRecognizer();
            searchTap.Tapped += TapGestureRecognizer_SearchTapped;
            searchIcon.GestureRecognizers.Add(searchTap);
            searchInputLayout.LeadingView = searchIcon;

            SearchEntry.Focused += SearchEntry_Focused;
            SearchEntry.SetBinding(IsEnabledProperty, new Binding("IsSearching", converter: (IValueConverter)GetStaticResource("InverseBoolConverter")));
            SearchEntry.Placeholder = (string)new TranslateExtension { Text = "Search" }.ProvideValue(null);
            SearchEntry.SetBinding(Entry.ReturnCommandProperty, new Binding("SearchCommand", BindingMode.OneTime));
            SearchEntry.ReturnType = ReturnType.Search;
            SearchEntry.SetBinding(Entry.TextProperty, "SearchText");
            SearchEntry.Unfocused += SearchEntry_Unfocused;
            searchInputLayout.InputView = SearchEntry;

            searchStack.Children.Add(searchInputLayout);
            searchBorder.Content = searchStack;
            searchGrid.Children.Add(searchBorder);
            contentGrid.Children.Add(searchGrid);

            // Line items
            var lineItemsList = new SfListView();
            Grid.SetRow(lineItemsList, 2);
            lineItemsList.AutoFitMode = AutoFitMode.DynamicHeight;
            lineItemsList.SetBinding(SfListView.ItemsSourceProperty, "DisplayLineItems");
            lineItemsList.ItemTemplate = (DataTemplate)GetStaticResource("OrderItemTemplate");
            lineItemsList.SelectionBackgroundColor = Color.Transparent;
            lineItemsList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
            lineItemsList.VerticalOptions = LayoutOptions.FillAndExpand;
            contentGrid.Children.Add(lineItemsList);

            // Confirm button
            var buttonStack = new StackLayout();
            Grid.SetRow(buttonStack, 3);
            buttonStack.Padding = (Thickness)GetStaticResource("SpacingSize");
            buttonStack.Style = (Style)GetStaticResource("BaseStackLayout");

            var confirmButton = new SfButton();
            confirmButton.SetBinding(SfButton.CommandProperty, "ConfirmCommand");
            confirmButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            confirmButton.Style = (Style)GetStaticResource("PopupButtonStyle");
            var confirmText = new TranslateExtension
            {
                Converter = (IValueConverter)GetStaticResource("UppercaseConverter"),
                Text = "Confirm"
            };
            confirmButton.Text = (string)((IMarkupExtension)confirmText).ProvideValue(null);

            var disabledTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("CanConfirm"),
                Value = "False"
            };
            disabledTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = GetStaticResource("PopupButtonDisabledStyle")
            });
            confirmButton.Triggers.Add(disabledTrigger);

            buttonStack.Children.Add(confirmButton);
            contentGrid.Children.Add(buttonStack);

            Content = contentGrid;

            // Bottom content
            var bottomGrid = new Grid();
            bottomGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            var customerDetails = new CustomerDetails();
            customerDetails.SetBinding(IsVisibleProperty, "ShouldShowUserDetails");
            customerDetails.SetBinding(CustomerDetails.SelectedUserItemViewModelProperty, "SelectedUser");
            bottomGrid.Children.Add(customerDetails);

            SetValue(BottomContentProperty, bottomGrid);
        }

        /// <summary>
        /// Page resources win over application resources, and a key found in neither throws, so a
        /// missing style stops page construction.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
