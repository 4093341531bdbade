/*
 * Builds in code the view for one redeemed coupon on the user reward page, as part of the page
 * class. CreateRedeemedCouponItemView makes a StackLayout that holds a three-column, two-row grid
 * followed by a separator line. The method takes no data: every changing value comes from a
 * binding, resolved against whatever BindingContext the returned view gets. Styles and colors come
 * through FindStaticResource, which looks in the page's own dictionary first and then in the
 * application's, and captions are localized through Translate. Each call builds a new, separate
 * view tree.
 */
using Xamarin.Forms;

using MvvmCross.Forms.Presenters.Attributes;

using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;

using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class UserRewardPage:BaseContentPage<UserRewardViewModel>
    {
        /// <summary>
        /// Looks in the page's Resources first, so a page-level key shadows an application-level
        /// key with the same name. If neither dictionary has the key, the indexer on
        /// Application.Current.Resources throws KeyNotFoundException. The value is read once, when
        /// the view is built, so a resource replaced later does not reach views that already exist.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // Resources can be null when the page defines no dictionary of its own; the check
            // skips straight to the application lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Uses the XAML TranslateExtension outside XAML by setting Text and calling ProvideValue
        /// directly, then casting the result to string. The caption is translated once, when the
        /// view is built, and is not updated afterwards.
        /// </summary>
        private static string Translate(string text)
        {
            return (string)new TranslateExtension { Text = text }.ProvideValue(null);
        }

        /// <summary>
        /// Builds the coupon view, with the image at the left, the date, code and title in the
        /// middle, the spending conditions below those, and the discount and use button at the
        /// right across both rows.
        /// </summary>
        private View CreateRedeemedCouponItemView()
        {
            var root = new StackLayout();

            // The columns are a fixed 70 for the image, a star column that takes the remaining
            // width, and a fixed 120 for the discount. With a 360-wide row and the default column
            // spacing of 6, the middle column gets 360 - 70 - 120 - 12 = 158. The first row sizes
            // to its content and the second row takes the remaining height.
            var grid = new Grid
            {
                Margin = new Thickness(0, 4),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("70, *, 120"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, *")
            };

            // Coupon image
            var imageBorder = new SfBorder
            {
                Style = (Style)FindStaticResource("SFBorderImage")
            };
            // Row is left at the default 0, so the image sits beside the info stack and above the
            // conditions.
            Grid.SetColumn(imageBorder, 0);
            // A 65 width leaves a small gap inside the fixed 70 column.
            var image = new CachedImage
            {
                WidthRequest = 65,
                Style = (Style)FindStaticResource("FFImageSize"),
                Aspect = Aspect.AspectFill
            };
            // Paths like this one are resolved on the BindingContext that the view inherits, not
            // on the page's view model.
            image.SetBinding(CachedImage.SourceProperty, "TileImageUrl");
            imageBorder.Content = image;
            grid.Children.Add(imageBorder);

            // Date range, code and title
            var infoStack = new StackLayout { Spacing = 0 };
            // Row stays 0; the conditions take row 1 below this stack.
            Grid.SetColumn(infoStack, 1);

            var dateBorder = new SfBorder
            {
                BorderWidth = 0,
                Padding = new Thickness(3, 0),
                CornerRadius = new Thickness(30)
            };
            Grid.SetRow(dateBorder, 0);
            Grid.SetColumn(dateBorder, 1);
            // Unlike the static lookups, this tracks the "Gray-200" resource, so the pill
            // background changes if that resource is replaced at run time.
            dateBorder.SetDynamicResource(SfBorder.BackgroundColorProperty, "Gray-200");
            // Single-line tail truncation keeps the date, code and title each to one line, so long
            // text cannot push the star column's height around.
            var dateLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelSecondary"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            dateLabel.SetBinding(Label.TextProperty, "DateRangeText");
            dateBorder.Content = dateLabel;
            infoStack.Children.Add(dateBorder);

            var codeLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelSecondary"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            Grid.SetRow(codeLabel, 0);
            codeLabel.SetBinding(Label.TextProperty, "Code");
            infoStack.Children.Add(codeLabel);

            var titleLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelMain"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            Grid.SetRow(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            infoStack.Children.Add(titleLabel);

            grid.Children.Add(infoStack);

            // Minimum spend and cap
            var conditionStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Spanning columns 0 and 1 puts the conditions under both the image and the info
            // stack, while column 2 stays with the discount column.
            Grid.SetColumnSpan(conditionStack, 2);
            Grid.SetRow(conditionStack, 1);

            var minSpendStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 2, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // A 3-wide colored bar marks the minimum spend block; the cap block uses the same
            // layout with a different color.
            var minSpendSeparator = new BoxView
            {
                Margin = new Thickness(0, 0, 3, 0),
                BackgroundColor = (Color)FindStaticResource("ArcLightBlue"),
                Style = (Style)FindStaticResource("VerticalSeparator"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 3
            };
            minSpendStack.Children.Add(minSpendSeparator);
            var minSpendTextStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // FontSize 10 is set in code alongside the style.
            var minSpendCaption = new Label
            {
                FontSize = 10,
                Style = (Style)FindStaticResource("LabelSecondary"),
                Text = Translate("MinSpend")
            };
            minSpendTextStack.Children.Add(minSpendCaption);
            var minSpendValueStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            var minSpendValue = new Label
            {
                Margin = new Thickness(0, 0, 1, 0),
                Style = (Style)FindStaticResource("LabelMain")
            };
            // MinimumSpendingText is shown as it arrives; no formatting is applied here.
            minSpendValue.SetBinding(Label.TextProperty, "MinimumSpendingText");
            minSpendValueStack.Children.Add(minSpendValue);
            minSpendTextStack.Children.Add(minSpendValueStack);
            minSpendStack.Children.Add(minSpendTextStack);
            conditionStack.Children.Add(minSpendStack);

            var cappedStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 2, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // When IsCappedAtVisible is false the whole cap block is hidden. The horizontal
            // StackLayout leaves no space for it, so the minimum spend block keeps its place.
            cappedStack.SetBinding(VisualElement.IsVisibleProperty, "IsCappedAtVisible");
            var cappedSeparator = new BoxView
            {
                Margin = new Thickness(0, 0, 3, 0),
                BackgroundColor = (Color)FindStaticResource("WarningColor"),
                Style = (Style)FindStaticResource("VerticalSeparator"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 3
            };
            cappedStack.Children.Add(cappedSeparator);
            var cappedTextStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            var cappedCaption = new Label
            {
                FontSize = 10,
                Style = (Style)FindStaticResource("LabelSecondary"),
                Text = "Capped At"
            };
            cappedTextStack.Children.Add(cappedCaption);
            var cappedValueStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            var cappedValue = new Label
            {
                Margin = new Thickness(0, 0, 1, 0),
                Style = (Style)FindStaticResource("LabelMain")
            };
            // Shown only through the block's visibility binding above; the label itself has no
            // visibility binding.
            cappedValue.SetBinding(Label.TextProperty, "CappedAtText");
            cappedValueStack.Children.Add(cappedValue);
            cappedTextStack.Children.Add(cappedValueStack);
            cappedStack.Children.Add(cappedTextStack);
            conditionStack.Children.Add(cappedStack);

            grid.Children.Add(conditionStack);

            // Discount and use button
            var discountColumn = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            // Column 2 across both rows lets the discount and button run the full height of the
            // view, whatever the heights of the rows.
            Grid.SetColumn(discountColumn, 2);
            Grid.SetRowSpan(discountColumn, 2);

            var discountRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // No color or width is set here, so this divider takes them from the VerticalSeparator
            // style.
            var discountSeparator = new BoxView
            {
                Margin = new Thickness(0, 0, 3, 0),
                Style = (Style)FindStaticResource("VerticalSeparator"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            discountRow.Children.Add(discountSeparator);

            var discountStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            var discountLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("LabelMainBold")
            };
            // A larger, bold, centered value makes the discount the main element of the right-hand
            // column.
            discountLabel.SetBinding(Label.TextProperty, "DiscountText");
            discountStack.Children.Add(discountLabel);

            var useButton = new SfButton
            {
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 25,
                Style = (Style)FindStaticResource("MainButton"),
                CornerRadius = new Thickness(30)
            };
            // The button is visible only while CanBeUsed is true. When it is hidden, the discount
            // label stays alone, centered in the column.
            useButton.SetBinding(VisualElement.IsVisibleProperty, "CanBeUsed");
            // The command is bound on the same context as the other paths, so each coupon runs its
            // own ShowCouponDetailCommand.
            useButton.SetBinding(SfButton.CommandProperty, "ShowCouponDetailCommand");
            var useLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelSecondary"),
                Padding = new Thickness(8, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = Translate("Use")
            };
            // A Label is used as the button's content so the caption can take the LabelSecondary
            // style, bold text and padding.
            useButton.Content = useLabel;
            discountStack.Children.Add(useButton);

            discountRow.Children.Add(discountStack);
            discountColumn.Children.Add(discountRow);
            grid.Children.Add(discountColumn);

            root.Children.Add(grid);

            // The separator is added to root after the grid, so it draws below each coupon and
            // divides it from the next view.
            var separator = new BoxView
            {
                Margin = new Thickness(0, 0, 0, 6),
                Style = (Style)FindStaticResource("Separator"),
                VerticalOptions = LayoutOptions.Start
            };
            root.Children.Add(separator);

            // Nothing is bound until a BindingContext is set on root or inherited from its parent;
            // until then every bound field is empty.
            return root;
        }
    }
}
