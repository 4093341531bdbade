/*
 * Builds the view's layout in code, with hidden header shortcuts and balance cards above a
 * refreshable article list and progress bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments.SegmentContentViews {
	public partial class ConsumerHomePageSegmentContentView : ContentView {

		/// <summary>
		/// The GetResource helper checks this view's resources first, then falls back to the
		/// application's resources for the same key.
		/// </summary>
		private void InitializeComponent() {
			object GetResource(string key) =>
				Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

			string Translate(string text) =>
				(string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);

			SfBorder CreateShortcut(string icon, string text) => new SfBorder {
				BorderColor = Color.Transparent,
				BackgroundColor = Color.White,
				Padding = new Thickness(8),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Content = new StackLayout {
					Children = {
						new Label {
							Text = icon,
							FontFamily = (string)GetResource("FontArclight"),
							FontSize = 22,
							VerticalOptions = LayoutOptions.Start,
							HorizontalOptions = LayoutOptions.Center,
						},
						new Label {
							Text = text,
							Style = (Style)GetResource("LabelMainBold"),
							FontSize = 12,
							VerticalOptions = LayoutOptions.End,
							HorizontalOptions = LayoutOptions.Center,
						},
					},
				},
			};

			SfBorder CreateBalanceCard(string icon, string text) => new SfBorder {
				Padding = new Thickness(5, 10),
				BackgroundColor = Color.FromHex("#EDE8F2"),
				BorderThickness = new Thickness(0),
				BorderWidth = 0,
				CornerRadius = new Thickness(8),
				Content = new StackLayout {
					Padding = new Thickness(8, 0),
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center,
					Children = {
						new Label {
							Style = (Style)GetResource("IconFontArclight"),
							Text = icon,
							TextColor = (Color)GetResource("WarningColor"),
						},
						new Label {
							Style = (Style)GetResource("LabelMain"),
							Text = text,
							VerticalTextAlignment = TextAlignment.Center,
						},
						new Label {
							HorizontalOptions = LayoutOptions.EndAndExpand,
							Style = (Style)GetResource("IconFontArclight"),
							Text = "\uE85C",
						},
					},
				},
			};

			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("ThisView", this);
			if (StyleId == null)
				StyleId = "ThisView";
			ThisView = this;

			var refreshViewStyle = new Style(typeof(RefreshView)) {
				Setters = {
					new Setter { Property = RefreshView.CommandProperty, Value = new Binding("ReloadCommand") },
					new Setter { Property = RefreshView.IsRefreshingProperty, Value = new Binding("IsRefreshing") },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
				},
			};
			Resources.Add("refreshViewStyle", refreshViewStyle);

			var articleItemTemplate = new DataTemplate(new ArticleItemTemplateLoader {
				parentValues = new object[] { null, this },
				root = this,
			}.LoadDataTemplate);
			articleItemTemplate.SetValue(BindableObject.BindingContextProperty, null);
			Resources.Add("ArticleItemTemplate", articleItemTemplate);

			var rootGrid = new Grid {
				BackgroundColor = Color.White,
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
				},
			};

			var headerGrid = new Grid {
				IsVisible = false,
				BackgroundColor = Color.White,
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
				},
			};
			Grid.SetRow(headerGrid, 0);

			var gradientGrid = new Grid {
				Background = (Brush)GetResource("BoGradientBrush"),
				HeightRequest = 50,
			};
			Grid.SetRow(gradientGrid, 0);
			headerGrid.Children.Add(gradientGrid);

			var shortcutsBorder = new SfBorder {
				Margin = new Thickness(16, 8),
				BorderColor = (Color)GetResource("InputFieldBorderColor"),
				BorderWidth = 1,
				HasShadow = true,
				Padding = new Thickness(16, 8),
				Style = (Style)GetResource("SFBorderRoundedCorner"),
				Content = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Spacing = 0,
					Padding = new Thickness(16, 0),
					Children = {
						CreateShortcut("\uE887", Translate("Earn")),
						CreateShortcut("\uE812", Translate("Redeem")),
						CreateShortcut("\uE827", "Reward"),
						CreateShortcut("\uE8BF", "Referral"),
						CreateShortcut("\uE870", Translate("History")),
					},
				},
			};
			Grid.SetRow(shortcutsBorder, 0);
			Grid.SetRowSpan(shortcutsBorder, 2);
			headerGrid.Children.Add(shortcutsBorder);
			rootGrid.Children.Add(headerGrid);

			var balanceLayout = new StackLayout {
				IsVisible = false,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center,
				Spacing = 20,
				Children = {
					CreateBalanceCard("\uE804", "10,000"),
					CreateBalanceCard("\uE812", "Earn More"),
				},
			};
			Grid.SetRow(balanceLayout, 1);
			rootGrid.Children.Add(balanceLayout);

			var articleGrid = new Grid {
				Padding = new Thickness(16, 6),
				BackgroundColor = Color.White,
			};
			Grid.SetRow(articleGrid, 0);

			var refreshView = new RefreshView {
				Style = refreshViewStyle,
			};

			var articleListView = new SfListView {
				Margin = new Thickness(0, 4, 0, 0),
				AutoFitMode = AutoFitMode.Height,
				IsScrollBarVisible = true,
				SelectionBackgroundColor = Color.Transparent,
				ItemTemplate = articleItemTemplate,
			};
			articleListView.SetBinding(VisualElement.IsVisibleProperty, "IsArticleVisible");
			articleListView.SetBinding(SfListView.ItemsSourceProperty, "Articles");

			var headerTemplate = new DataTemplate(new ArticleHeaderTemplateLoader {
				parentValues = new object[] { null, articleListView, refreshView, articleGrid, rootGrid, this },
				root = this,
			}.LoadDataTemplate);
			articleListView.HeaderTemplate = headerTemplate;

			refreshView.Content = articleListView;
			articleGrid.Children.Add(refreshView);

			var progressBar = new SfLinearProgressBar {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
			};
			progressBar.SetBinding(VisualElement.IsVisibleProperty, "IsProgressBarVisible");
			articleGrid.Children.Add(progressBar);

			rootGrid.Children.Add(articleGrid);
			Content = rootGrid;
		}
	}
}
