/*
 * Builds the visual for one coupon entry in code rather than markup: a two-row, three-column grid
 * with the tile image, a stacked summary of date range, code, title and points, a strip of
 * spending conditions under both, and a discount with a redeem button down the right side. Every
 * changing value comes from a binding path, so the bindings resolve against whatever
 * BindingContext the returned view is given. Styles and colors are fetched through FindResource,
 * which checks page resources before application resources. Fixed captions are translated once,
 * when the view is built.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponListPage : BaseContentPage<CouponListViewModel>
    {
        /// <summary>
        /// InitializeComponent loads the XAML part of this partial class, so resources declared
        /// there are visible to FindResource only after this call.
        /// </summary>
        public CouponListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks in the page dictionary first, so a page-level entry overrides an application-wide
        /// one with the same key. The fallback indexer throws when the key is in neither
        /// dictionary. A misspelled key therefore fails while the row is being built, not when it
        /// is drawn.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Uses the markup extension outside XAML by setting Text and calling ProvideValue with no
        /// service provider. The result is cast to string and assigned as a plain value, so the
        /// caption is a snapshot rather than a binding.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Each of the three tappable areas gets its own recognizer from here. No CommandParameter
        /// is set, so the command resolves from the row's BindingContext and receives a null
        /// parameter.
        /// </summary>
        private static TapGestureRecognizer CreateShowDetailTap()
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowCouponDetailCommand");
            return tap;
        }

        private View CreateCouponItemView()
        {
            var root = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 0)
            };

            var grid = new Grid
            {
                Margin = new Thickness(0, 4)
            };
            // The image and redeem columns are fixed and the summary takes the rest. For example,
            // on a 360-wide screen the root padding leaves 328, and 328 - 70 - 120 leaves 138 for
            // column 1 before the grid's column spacing is subtracted.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            // Both rows size to their content, so the item's height follows the taller of the
            // summary stack and the redeem column.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Coupon image
            var imageBorder = new SfBorder();
            Grid.SetColumn(imageBorder, 0);
            imageBorder.Style = (Style)FindResource("SFBorderImage");
            imageBorder.GestureRecognizers.Add(CreateShowDetailTap());

            var image = new CachedImage
            {
                WidthRequest = 65
            };
            image.SetBinding(CachedImage.SourceProperty, "TileImageUrl");
            // The local WidthRequest of 65 wins over any width in FFImageSize, because locally set
            // values take precedence over style setters.
            image.Style = (Style)FindResource("FFImageSize");
            image.Aspect = Aspect.AspectFill;
            imageBorder.Content = image;
            grid.Children.Add(imageBorder);

            // Coupon summary
            var infoLayout = new StackLayout
            {
                Spacing = 0
            };
            // No row is set, so the summary occupies row 0 only; row 1 belongs to the conditions
            // strip.
            Grid.SetColumn(infoLayout, 1);
            infoLayout.GestureRecognizers.Add(CreateShowDetailTap());

            var dateBorder = new SfBorder
            {
                BorderWidth = 0,
                Padding = new Thickness(3, 0),
                CornerRadius = new Thickness(30)
            };
            Grid.SetRow(dateBorder, 0);
            Grid.SetColumn(dateBorder, 1);
            // Unlike the FindResource lookups, which copy a value once, a dynamic resource keeps
            // tracking the key. Replacing "Gray-200" at run time therefore recolors existing rows.
            dateBorder.SetDynamicResource(SfBorder.BackgroundColorProperty, "Gray-200");

            var dateLabel = new Label();
            dateLabel.Style = (Style)FindResource("LabelSecondary");
            // Single-line tail truncation keeps the narrow star column from growing taller when a
            // date range is long. The code, title and points labels below do the same.
            dateLabel.LineBreakMode = LineBreakMode.TailTruncation;
            dateLabel.MaxLines = 1;
            dateLabel.SetBinding(Label.TextProperty, "DateRangeText");
            dateBorder.Content = dateLabel;
            infoLayout.Children.Add(dateBorder);

            var codeLabel = new Label();
            Grid.SetRow(codeLabel, 0);
            codeLabel.Style = (Style)FindResource("LabelSecondary");
            codeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            codeLabel.MaxLines = 1;
            codeLabel.SetBinding(Label.TextProperty, "Code");
            infoLayout.Children.Add(codeLabel);

            var titleLabel = new Label();
            Grid.SetRow(titleLabel, 0);
            titleLabel.Style = (Style)FindResource("LabelMain");
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            titleLabel.MaxLines = 1;
            titleLabel.SetBinding(Label.TextProperty, "Title");
            infoLayout.Children.Add(titleLabel);

            var pointsLabel = new Label();
            Grid.SetRow(pointsLabel, 0);
            pointsLabel.Style = (Style)FindResource("LabelMainBold");
            pointsLabel.SetBinding(Label.TextProperty, "PointsText");
            pointsLabel.LineBreakMode = LineBreakMode.TailTruncation;
            pointsLabel.MaxLines = 1;
            // This local size overrides whatever font size LabelMainBold sets.
            pointsLabel.FontSize = 14;
            infoLayout.Children.Add(pointsLabel);
            grid.Children.Add(infoLayout);

            // Conditions row
            var conditionsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // The strip starts under the image and spans columns 0 and 1. Column 2 in row 1 is
            // already covered by the redeem column's row span.
            Grid.SetColumnSpan(conditionsLayout, 2);
            Grid.SetRow(conditionsLayout, 1);
            conditionsLayout.GestureRecognizers.Add(CreateShowDetailTap());

            var minSpendLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 2, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var minSpendSeparator = new BoxView
            {
                Margin = new Thickness(0, 0, 3, 0)
            };
            // The resource is unboxed to Color, so an entry of any other type throws here. Because
            // the value is copied once, it does not follow later changes to the key.
            minSpendSeparator.BackgroundColor = (Color)FindResource("ArcLightBlue");
            minSpendSeparator.Style = (Style)FindResource("VerticalSeparator");
            minSpendSeparator.VerticalOptions = LayoutOptions.FillAndExpand;
            minSpendSeparator.WidthRequest = 3;
            minSpendLayout.Children.Add(minSpendSeparator);

            var minSpendTextLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var minSpendCaption = new Label
            {
                FontSize = 10
            };
            minSpendCaption.Style = (Style)FindResource("LabelSecondary");
            // The caption is resolved through Translate once per built row.
            minSpendCaption.Text = Translate("MinSpend");
            minSpendTextLayout.Children.Add(minSpendCaption);

            var minSpendValueLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var minSpendValue = new Label
            {
                Margin = new Thickness(0, 0, 1, 0)
            };
            minSpendValue.Style = (Style)FindResource("LabelMain");
            minSpendValue.SetBinding(Label.TextProperty, "MinimumSpendingText");
            minSpendValueLayout.Children.Add(minSpendValue);
            minSpendTextLayout.Children.Add(minSpendValueLayout);
            minSpendLayout.Children.Add(minSpendTextLayout);
            conditionsLayout.Children.Add(minSpendLayout);

            var cappedLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 2, 0)
            };
            // When IsCappedAtVisible is false, the whole cap block is hidden. Hidden children take
            // no space in a StackLayout, so the minimum-spend block then stands alone at the left.
            cappedLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCappedAtVisible");
            cappedLayout.Orientation = StackOrientation.Horizontal;
            cappedLayout.Spacing = 0;
            cappedLayout.VerticalOptions = LayoutOptions.Center;

            var cappedSeparator = new BoxView
            {
                Margin = new Thickness(0, 0, 3, 0)
            };
            // The warning color sets this bar apart from the blue minimum-spend bar, while the two
            // blocks otherwise share the same structure.
            cappedSeparator.BackgroundColor = (Color)FindResource("WarningColor");
            cappedSeparator.Style = (Style)FindResource("VerticalSeparator");
            cappedSeparator.VerticalOptions = LayoutOptions.FillAndExpand;
            cappedSeparator.WidthRequest = 3;
            cappedLayout.Children.Add(cappedSeparator);

            var cappedTextLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var cappedCaption = new Label
            {
                FontSize = 10
            };
            cappedCaption.Style = (Style)FindResource("LabelSecondary");
            cappedCaption.Text = Translate("CappedAt");
            cappedTextLayout.Children.Add(cappedCaption);

            var cappedValueLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var cappedValue = new Label
            {
                Margin = new Thickness(0, 0, 1, 0)
            };
            cappedValue.Style = (Style)FindResource("LabelMain");
            cappedValue.SetBinding(Label.TextProperty, "CappedAtText");
            cappedValueLayout.Children.Add(cappedValue);
            cappedTextLayout.Children.Add(cappedValueLayout);
            cappedLayout.Children.Add(cappedTextLayout);
            conditionsLayout.Children.Add(cappedLayout);
            grid.Children.Add(conditionsLayout);

            // Discount and redeem
            var redeemColumn = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            // Spanning both rows lets the discount and button center against the full item height
            // instead of only the summary row.
            Grid.SetColumn(redeemColumn, 2);
            Grid.SetRowSpan(redeemColumn, 2);

            var redeemRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var redeemSeparator = new BoxView
            {
                Margin = new Thickness(0, 0, 3, 0)
            };
            // No color or width is set here, unlike the two condition bars, so this bar's look
            // comes entirely from VerticalSeparator.
            redeemSeparator.Style = (Style)FindResource("VerticalSeparator");
            redeemSeparator.VerticalOptions = LayoutOptions.FillAndExpand;
            redeemRow.Children.Add(redeemSeparator);

            var redeemLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            var discountLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center
            };
            discountLabel.Style = (Style)FindResource("LabelMainBold");
            discountLabel.SetBinding(Label.TextProperty, "DiscountText");
            redeemLayout.Children.Add(discountLabel);

            var redeemButton = new SfButton();
            // Like the tap commands, this binds on the row's context and passes no parameter. The
            // command therefore has to know its coupon from that context.
            redeemButton.SetBinding(SfButton.CommandProperty, "ConfirmRedeemCouponCommand");
            // The fixed height of 25 sets the size of the button's rounded edges and of the label
            // inside it.
            redeemButton.HeightRequest = 25;
            redeemButton.Style = (Style)FindResource("MainButton");
            redeemButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30));

            var redeemLabel = new Label
            {
                Padding = new Thickness(8, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            redeemLabel.Style = (Style)FindResource("LabelMainBold");
            // The button shows its translated text through a Label set as Content, so
            // LabelMainBold controls the text style.
            redeemLabel.Text = Translate("Redeem");
            redeemButton.Content = redeemLabel;
            redeemLayout.Children.Add(redeemButton);
            redeemRow.Children.Add(redeemLayout);
            redeemColumn.Children.Add(redeemRow);
            grid.Children.Add(redeemColumn);

            root.Children.Add(grid);

            var separator = new BoxView
            {
                Margin = new Thickness(0, 0, 0, 8)
            };
            // The separator is added after the grid inside the padded root, so it lines up with
            // the content edges. Its bottom margin of 8 leaves a gap before the next item.
            separator.Style = (Style)FindResource("Separator");
            separator.VerticalOptions = LayoutOptions.Start;
            root.Children.Add(separator);

            // Each call builds and returns a new, independent tree, and nothing is stored on the
            // page. Separate calls therefore never share controls.
            return root;
        }
    }
}
