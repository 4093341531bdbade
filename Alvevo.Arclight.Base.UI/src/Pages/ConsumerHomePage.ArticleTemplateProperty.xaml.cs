/*
 * Builds, in code, the row template that shows each WordPress article on the consumer home page,
 * and exposes it through ArticleTemplate. Each call of the factory creates a new tree: a bordered
 * thumbnail in the left quarter, a text grid on the right with the date, a highlight icon, the
 * title and the content, and a separator below. The controls bind to WpArticle properties through
 * the item's binding context. The image and each label carry their own tap recognizer, bound to
 * the article's OnClickCommand. Styles are looked up by key, in page resources first and then in
 * application resources.
 */
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using ReactiveUI;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConsumerHomePage : BaseContentPage<ConsumerHomeViewModel> {
		public ConsumerHomePage() {
			InitializeComponent();

			// Load article template
			ArticleTemplate = new DataTemplate(LoadDataTemplate);
		}

		/// <summary>
		/// This is set only in the constructor. The factory runs each time the template creates
		/// content, so no control is shared between rows.
		/// </summary>
		public DataTemplate ArticleTemplate { get; }

		private object LoadDataTemplate() {
			var image = new CachedImage {
				HeightRequest = 64,
				Style = GetStyle("FFImageSize"),
				WidthRequest = 64
			};
			image.SetBinding(CachedImage.SourceProperty, nameof(WpArticle.TileImageUrl));
			// Each control gets a new recognizer. The border, the grids and the separator carry
			// none.
			image.GestureRecognizers.Add(CreateArticleTap());

			var imageBorder = new SfBorder {
				BackgroundColor = Color.White,
				CornerRadius = new Thickness(4),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = GetStyle("SFBorderImage"),
				VerticalOptions = LayoutOptions.StartAndExpand,
				Content = image
			};
			Grid.SetColumn(imageBorder, 0);

			var dateLabel = new Label {
				Style = GetStyle("LabelSecondary"),
				VerticalOptions = LayoutOptions.Center
			};
			dateLabel.SetBinding(Label.TextProperty, nameof(WpArticle.UpdatedDateText));
			dateLabel.GestureRecognizers.Add(CreateArticleTap());

			var highlightLabel = new Label {
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Style = GetStyle("IconFontArclight"),
				Text = "\uE8BD"
			};
			// The icon appears only for highlighted articles. Its glyph comes from the icon font
			// style.
			highlightLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(WpArticle.IsHighlighted));
			highlightLabel.GestureRecognizers.Add(CreateArticleTap());
			Grid.SetColumn(highlightLabel, 1);

			var titleLabel = new Label {
				FontSize = 16,
				LineBreakMode = LineBreakMode.TailTruncation,
				MaxLines = 2,
				Style = GetStyle("LabelMainBold")
			};
			titleLabel.SetBinding(Label.TextProperty, nameof(WpArticle.Title));
			titleLabel.GestureRecognizers.Add(CreateArticleTap());
			Grid.SetRow(titleLabel, 1);
			// The title and content span both columns and run beneath the icon, while the date
			// shares row 0 with the icon.
			Grid.SetColumnSpan(titleLabel, 2);

			var contentLabel = new Label {
				LineBreakMode = LineBreakMode.TailTruncation,
				MaxLines = 2,
				Style = GetStyle("LabelSecondary")
			};
			contentLabel.SetBinding(Label.TextProperty, nameof(WpArticle.Content));
			contentLabel.GestureRecognizers.Add(CreateArticleTap());
			Grid.SetRow(contentLabel, 2);
			Grid.SetColumnSpan(contentLabel, 2);

			var textGrid = new Grid {
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				ColumnSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				},
				RowSpacing = 0,
				Children = {
					dateLabel,
					highlightLabel,
					titleLabel,
					contentLabel
				}
			};
			Grid.SetColumn(textGrid, 1);

			return new StackLayout {
				Padding = new Thickness(16, 16, 16, 0),
				BackgroundColor = Color.White,
				Children = {
					new Grid {
						// Star against 3 Star gives the image a quarter of the width. For example,
						// 360 wide minus 32 padding leaves 328, split as 82 and 246.
						ColumnDefinitions = {
							new ColumnDefinition { Width = GridLength.Star },
							new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
						},
						ColumnSpacing = 0,
						Children = {
							imageBorder,
							textGrid
						}
					},
					new BoxView {
						Margin = new Thickness(0, 4, 0, 0),
						Style = GetStyle("Separator"),
						VerticalOptions = LayoutOptions.Start
					}
				}
			};
		}

		private static TapGestureRecognizer CreateArticleTap() {
			var tap = new TapGestureRecognizer();
			// The path resolves against the binding context the recognizer inherits from its view,
			// so it targets the tapped article's command.
			tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(WpArticle.OnClickCommand));
			return tap;
		}

		private Style GetStyle(string key) {
			// Page resources win over application resources with the same key. The cast throws if
			// the key holds something that is not a Style.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Style)value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return (Style)value;
			// Returning null leaves the control with its default styling.
			return null;
		}
	}
}
