/*
 * Builds the consumer home-page segment view. The constructor loads the compiled XAML, and a
 * private method can instead load the same markup at runtime. The nested article template builds
 * each list item's visual tree in code. Every element in that tree gets its data from bindings to
 * the item's binding context and its look from dynamic resources, so style changes still reach
 * views that were already built. Tapping the text block or the tile image binds to the same item
 * command.
 */
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments.SegmentContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumerHomePageSegmentContentView : Xamarin.Forms.ContentView
    {
        public ConsumerHomePageSegmentContentView() { InitializeComponent (); }
        
        /// <summary>
        /// Parses the XAML tied to this type into this instance at runtime, instead of the compiled
        /// path the constructor uses through InitializeComponent.
        /// </summary>
        private void LoadMarkupAtRuntime() { Extensions.LoadFromXaml(this, typeof(ConsumerHomePageSegmentContentView)); }

        private sealed partial class ArticleItemTemplate
        {
            /// <summary>
            /// Creates a new element tree on each call, so list items never share view instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout { Margin = new Thickness(0, 6) };

                // Star sizing splits the width 3:1. For example, 400 units of width gives 300 to
                // the text column and 100 to the image column.
                var outerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // Three auto-height rows stack the date, title and content. The star column takes
                // the width left over after the auto column fits the highlight icon beside the
                // date.
                var textGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // Binding the command by path makes each item run its own OnClickCommand. The
                // image below gets a separate recognizer bound to the same path.
                var textTap = new TapGestureRecognizer();
                textTap.SetBinding(TapGestureRecognizer.CommandProperty, "OnClickCommand");
                textGrid.GestureRecognizers.Add(textTap);

                var dateLabel = new Label { VerticalOptions = LayoutOptions.Center };
                dateLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                dateLabel.SetBinding(Label.TextProperty, "UpdatedDateText");
                textGrid.Children.Add(dateLabel);

                // Sits in row 0, column 1, right of the date, and is visible only while the item's
                // IsHighlighted is true.
                var highlightLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.End,
                    Text = "\uE8BD"
                };
                Grid.SetColumn(highlightLabel, 1);
                highlightLabel.SetBinding(VisualElement.IsVisibleProperty, "IsHighlighted");
                highlightLabel.SetDynamicResource(VisualElement.StyleProperty, "IconFontArclight");
                textGrid.Children.Add(highlightLabel);

                var titleLabel = new Label
                {
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                };
                Grid.SetRow(titleLabel, 1);
                // Spanning both columns gives the title the full text width, cut off with an
                // ellipsis after two lines.
                Grid.SetColumnSpan(titleLabel, 2);
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMainBold");
                titleLabel.SetBinding(Label.TextProperty, "Title");
                textGrid.Children.Add(titleLabel);

                var contentLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                };
                Grid.SetRow(contentLabel, 2);
                Grid.SetColumnSpan(contentLabel, 2);
                contentLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                contentLabel.SetBinding(Label.TextProperty, "Content");
                textGrid.Children.Add(contentLabel);

                outerGrid.Children.Add(textGrid);

                var imageBorder = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(imageBorder, 1);
                // Values set directly on the border take precedence over any matching setters in
                // the SFBorderImage style applied next.
                imageBorder.SetValue(SfBorder.BackgroundColorProperty, Color.White);
                imageBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4));
                imageBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");

                // The 64 by 64 request keeps every tile the same size whatever the source image
                // is. The cached image loader fetches the source from TileImageUrl.
                var tileImage = new CachedImage
                {
                    HeightRequest = 64,
                    WidthRequest = 64
                };
                tileImage.SetBinding(CachedImage.SourceProperty, "TileImageUrl");
                tileImage.SetDynamicResource(VisualElement.StyleProperty, "FFImageSize");
                var imageTap = new TapGestureRecognizer();
                imageTap.SetBinding(TapGestureRecognizer.CommandProperty, "OnClickCommand");
                tileImage.GestureRecognizers.Add(imageTap);

                imageBorder.Content = tileImage;
                outerGrid.Children.Add(imageBorder);
                root.Children.Add(outerGrid);

                // All of the separator's appearance beyond its alignment comes from the Separator
                // resource style.
                var separator = new BoxView { VerticalOptions = LayoutOptions.Start };
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                root.Children.Add(separator);

                return root;
            }
        }
    }
}
