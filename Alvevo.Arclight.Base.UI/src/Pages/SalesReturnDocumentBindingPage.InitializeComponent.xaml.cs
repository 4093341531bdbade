/*
 * Builds the page's visual tree in code: it binds page properties, registers styles and popup
 * views as page resources, then builds the top bar, the bottom popup and the main grid. A
 * DataTrigger on CurrentBottomPopup puts the filters view or the unit conversion view into the
 * popup. Resources are added first because later lookups read them.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Views.Controls;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;
using Label = Xamarin.Forms.Label;

namespace Alvevo.Arclight.Base.UI.Pages;

public partial class SalesReturnDocumentBindingPage : BaseContentPage<SalesReturnDocumentBindingViewModel>
{
	private void InitializeComponent()
	{
		INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("This", this);
		if (StyleId == null)
		{
			StyleId = "This";
		}
		This = this;

		SetBinding(Page.TitleProperty, new Binding("Title"));
		SetBinding(IsPopupVisibleProperty, new Binding("IsPopupVisible"));
		SetValue(IsTopBarVisibleProperty, true);
		SetValue(NavigationPage.HasNavigationBarProperty, false);

		// Page resources
		Style verticalLines = new Style(typeof(BoxView));
		verticalLines.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 3.0 });
		verticalLines.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
		verticalLines.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
		verticalLines.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
		Resources.Add("VerticalLines", verticalLines);

		Style listViewStyle = new Style(typeof(SfListView));
		listViewStyle.Setters.Add(new Setter { Property = SfListView.AutoFitModeProperty, Value = AutoFitMode.Height });
		listViewStyle.Setters.Add(new Setter { Property = Grid.ColumnSpacingProperty, Value = 0.0 });
		listViewStyle.Setters.Add(new Setter { Property = SfListView.ItemSpacingProperty, Value = new Thickness(0.0) });
		listViewStyle.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 0.0 });
		listViewStyle.Setters.Add(new Setter { Property = SfListView.IsScrollBarVisibleProperty, Value = true });
		listViewStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindPageResource("GreyBaseBackground") });
		listViewStyle.Setters.Add(new Setter { Property = SfListView.SelectionBackgroundColorProperty, Value = Color.Transparent });
		listViewStyle.Setters.Add(new Setter { Property = SfListView.SelectionModeProperty, Value = Syncfusion.ListView.XForms.SelectionMode.Single });
		Resources.Add("lvStyle", listViewStyle);

		BoFiltersControl filtersControl = new BoFiltersControl();
		filtersControl.SetBinding(BoFiltersControl.ApplyCommandProperty, new Binding("ApplyFiltersCommand"));
		filtersControl.SetBinding(BoFiltersControl.CancelCommandProperty, new Binding("DismissPopupCommand"));
		filtersControl.SetBinding(BoFiltersControl.FiltersProperty, new Binding("Filters"));
		filtersControl.SetBinding(BoFiltersControl.IsFilterTamperedProperty, new Binding("IsFilterTampered", BindingMode.OneWay));
		Resources.Add("filterTemplate", filtersControl);

		UOMConversionRateView uomConversionRateView = new UOMConversionRateView();
		uomConversionRateView.SetBinding(UOMConversionRateView.SelectUomCommandProperty, new Binding("SelectAttributeOptionCommand"));
		uomConversionRateView.SetBinding(UOMConversionRateView.UomConversionItemsProperty, new Binding("UomConversionItems"));
		Resources.Add("UomConversionRateTemplate", uomConversionRateView);

		DataTemplate itemTemplate = new DataTemplate();
		ItemTemplateLoader itemTemplateLoader = new ItemTemplateLoader();
		itemTemplateLoader.parentValues = new object[] { itemTemplate, this };
		itemTemplateLoader.root = this;
		((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
		Resources.Add("itemTemplate", itemTemplate);

		// Top bar
		Grid topBar = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
			},
			RowSpacing = 0.0
		};
		topBar.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
		Label titleLabel = new Label
		{
			Padding = new Thickness(0.0, 12.0),
			Style = (Style)FindPageResource("HeaderTitleLeft")
		};
		titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
		topBar.Children.Add(titleLabel);
		SetValue(TopBarContentProperty, topBar);

		// Bottom popup
		ContentView bottomContent = new ContentView();
		bottomContent.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
		DataTrigger filtersTrigger = new DataTrigger(typeof(ContentView))
		{
			Binding = new Binding("CurrentBottomPopup"),
			Value = "Filters"
		};
		filtersTrigger.Setters.Add(new Setter { Property = ContentView.ContentProperty, Value = FindPageResource("filterTemplate") });
		bottomContent.Triggers.Add(filtersTrigger);
		DataTrigger uomConversionRateTrigger = new DataTrigger(typeof(ContentView))
		{
			Binding = new Binding("CurrentBottomPopup"),
			Value = "UomConversionRate"
		};
		uomConversionRateTrigger.Setters.Add(new Setter { Property = ContentView.ContentProperty, Value = FindPageResource("UomConversionRateTemplate") });
		bottomContent.Triggers.Add(uomConversionRateTrigger);
		SetValue(BottomContentProperty, bottomContent);

		// Main content
		Grid rootGrid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Star }
			},
			RowSpacing = 0.0
		};

		Grid searchBarGrid = new Grid
		{
			Padding = new Thickness(16.0, 8.0),
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto },
				new ColumnDefinition { Width = GridLength.Auto }
			},
			ColumnSpacing = 0.0,
			Style = (Style)FindPageResource("BaseGrid")
		};

		SfBorder searchBorder = new SfBorder
		{
			Margin = new Thickness(0.0),
			Style = (Style)FindPageResource("SFBorderSearchbar")
		};
		SfTextInputLayout searchInputLayout = new SfTextInputLayout
		{
			Style = (Style)FindPageResource("InputLayoutSearch")
		};
		Label searchIconLabel = new Label
		{
			Style = (Style)FindPageResource("LabelSearchbarIcon"),
			AutomationId = "entryCatalogSearchBar"
		};
		searchInputLayout.LeadingView = searchIconLabel;

		Label clearSearchLabel = new Label
		{
			FontSize = 12.0
		};
		clearSearchLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsClearSearchButtonVisible"));
		clearSearchLabel.Style = (Style)FindPageResource("IconFontArclight");
		clearSearchLabel.Text = "";
		TapGestureRecognizer clearSearchTap = new TapGestureRecognizer();
		clearSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearSearchCommand", BindingMode.OneTime));
		clearSearchLabel.GestureRecognizers.Add(clearSearchTap);
		searchInputLayout.TrailingView = clearSearchLabel;

		Entry searchEntry = new Entry
		{
			Placeholder = (string)new TranslateExtension { Text = "Search" }.ProvideValue(null)
		};
		searchEntry.SetBinding(Entry.TextProperty, new Binding("SearchText"));
		searchInputLayout.InputView = searchEntry;
		searchBorder.Content = searchInputLayout;
		searchBarGrid.Children.Add(searchBorder);

		SfBadgeView cartBadge = new SfBadgeView
		{
			AutomationId = "btnShoppingCart"
		};
		Grid.SetColumn(cartBadge, 1);
		cartBadge.SetBinding(TouchEffect.CommandProperty, new Binding("GoToCartCommand", BindingMode.OneTime));
		cartBadge.SetValue(TouchEffect.NativeAnimationProperty, true);
		cartBadge.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindPageResource("RippleColor"));
		cartBadge.SetValue(TouchEffect.NativeAnimationRadiusProperty, 20);
		cartBadge.SetBinding(SfBadgeView.BadgeTextProperty, new Binding("CartBadgeQuantity"));
		cartBadge.HorizontalOptions = LayoutOptions.Center;
		cartBadge.VerticalOptions = LayoutOptions.Center;
		cartBadge.WidthRequest = 50.0;
		BadgeSetting badgeSettings = new BadgeSetting
		{
			BackgroundColor = (Color)FindPageResource("DarkSuccessColor"),
			BadgeAnimation = BadgeAnimation.Scale,
			BadgeType = BadgeType.None,
			FontFamily = (string)FindPageResource("Montserrat-SemiBold"),
			FontSize = 10.0,
			Offset = new Point(-6.0, 0.0)
		};
		cartBadge.BadgeSettings = badgeSettings;
		Label cartIconLabel = new Label
		{
			Style = (Style)FindPageResource("IconFontArclight"),
			Text = ""
		};
		cartBadge.Content = cartIconLabel;
		TapGestureRecognizer cartTap = new TapGestureRecognizer();
		cartTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("GoToCartCommand", BindingMode.OneTime));
		cartBadge.GestureRecognizers.Add(cartTap);
		searchBarGrid.Children.Add(cartBadge);

		SfButton filterButton = new SfButton
		{
			AutomationId = "btnFilter"
		};
		Grid.SetColumn(filterButton, 2);
		filterButton.SetBinding(SfButton.CommandProperty, new Binding("ShowFilterCommand"));
		filterButton.Style = (Style)FindPageResource("ButtonSBUtility");
		filterButton.Text = "";
		filterButton.WidthRequest = 35.0;
		searchBarGrid.Children.Add(filterButton);

		Ellipse filterTamperedDot = new Ellipse
		{
			HeightRequest = 10.0,
			HorizontalOptions = LayoutOptions.Center
		};
		Grid.SetColumn(filterTamperedDot, 2);
		filterTamperedDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilterTampered"));
		filterTamperedDot.StrokeThickness = 0.0;
		filterTamperedDot.TranslationX = 5.0;
		filterTamperedDot.TranslationY = -7.0;
		filterTamperedDot.VerticalOptions = LayoutOptions.Center;
		filterTamperedDot.WidthRequest = 10.0;
		filterTamperedDot.Fill = new SolidColorBrush { Color = (Color)FindPageResource("WarningColor") };
		searchBarGrid.Children.Add(filterTamperedDot);

		rootGrid.Children.Add(searchBarGrid);

		SfLinearProgressBar busyBar = new SfLinearProgressBar
		{
			InputTransparent = true
		};
		Grid.SetRow(busyBar, 0);
		busyBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
		busyBar.VerticalOptions = LayoutOptions.Start;
		rootGrid.Children.Add(busyBar);

		RefreshView refreshView = new RefreshView
		{
			BackgroundColor = (Color)FindPageResource("GreyBaseBackground")
		};
		Grid.SetRow(refreshView, 1);
		refreshView.SetBinding(RefreshView.CommandProperty, new Binding("ReloadCommand"));
		refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));

		SfListView itemsListView = new SfListView
		{
			ItemSpacing = new Thickness(1.0),
			ItemTemplate = (DataTemplate)FindPageResource("itemTemplate")
		};
		itemsListView.SetBinding(SfListView.ItemsSourceProperty, new Binding("ItemsRx"));
		itemsListView.Style = (Style)FindPageResource("lvStyle");
		refreshView.Content = itemsListView;
		rootGrid.Children.Add(refreshView);

		Content = rootGrid;
	}

	private object FindPageResource(string key)
	{
		// Page resources take precedence; otherwise the key must exist in the application
		// dictionary, whose indexer throws if it is missing.
		if (Resources.TryGetValue(key, out object value))
		{
			return value;
		}
		return Application.Current.Resources[key];
	}

	private SalesReturnDocumentBindingPage This;

	/// <summary>
	/// Loads a row of the "itemTemplate" resource: the line view of SalesReturnDocumentBindingItemTemplate.
	/// </summary>
	private sealed class ItemTemplateLoader
	{
		internal object[] parentValues;
		internal SalesReturnDocumentBindingPage root;
		/// <summary>
		/// Each row gets a new view; parentValues and root are not read here.
		/// </summary>
		internal object LoadDataTemplate() => SalesReturnDocumentBindingItemTemplate.CreateContent();
	}
}
