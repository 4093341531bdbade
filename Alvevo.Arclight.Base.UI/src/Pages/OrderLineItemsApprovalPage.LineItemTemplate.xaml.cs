/*
 * Builds, in code, the visual tree for one line item on the approval page. It is a four-row grid
 * that stacks the order item view, a remark editor that can be shown or hidden, a separator, and a
 * price row with reject and approve buttons. Every changing value comes from a binding by property
 * path with no explicit source, so the tree depends on the binding context exposing those names.
 * Styles, colours and fonts are read through FindResource, and captions come from Translate.
 * BoundSpan lets the price labels mix bound values with fixed text.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages.Order.Templates;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderLineItemsApprovalPage : BaseContentPage<OrderLineItemsApprovalViewModel>
    {
        /// <summary>
        /// Each call creates a new, independent tree and keeps no reference to it. The four Auto
        /// rows take their content's height, and row spacing is zero, so the gaps between sections
        /// come only from each section's own margin or padding.
        /// </summary>
        private object LoadLineItemTemplate()
        {
            var rootGrid = new Grid
            {
                Style = (Style)FindResource("BaseGrid"),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0d
            };

            // Row 0 holds the order item view, placed above the remark section.
            var orderItem = new OrderItemTemplate();
            Grid.SetRow(orderItem, 0);
            rootGrid.Children.Add(orderItem);

            // Remark toggle and editor
            var remarkGrid = new Grid
            {
                Margin = new Thickness(11d, 0d, 16d, 8d),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(remarkGrid, 1);
            // The whole remark section, button and editor together, depends on
            // CanLineItemPriceApprovalRemark. The inner editor has a second, separate visibility
            // binding below.
            remarkGrid.SetBinding(VisualElement.IsVisibleProperty, "CanLineItemPriceApprovalRemark");

            var remarksButton = new SfButton { AutomationId = "btnRemarks" };
            Grid.SetRow(remarksButton, 0);
            Grid.SetColumn(remarksButton, 0);
            // The button only runs the command. The editor below appears or disappears only
            // through its own binding to IsLineItemPriceApprovalRemarkVisible.
            remarksButton.SetBinding(SfButton.CommandProperty, "ToggleLineItemPriceRemarkCommand");
            remarksButton.Style = (Style)FindResource("MainButtonRounded");
            // The caption is a single private-use code point, so it shows as a glyph only when the
            // applied style uses a font that defines it.
            remarksButton.Text = "\uE832";
            remarksButton.VerticalOptions = LayoutOptions.End;

            // Value is a string, as it would be in XAML. The trigger applies its setters while
            // IsLineItemPriceApprovalRemarkVisible is false, so the button is highlighted while
            // the editor is hidden.
            var remarkHiddenTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsLineItemPriceApprovalRemarkVisible"),
                Value = "False"
            };
            // Both stops use the same colour at offsets 0 and 1, so the gradient draws a flat
            // fill. Each stop is set as a dynamic resource through the internal handler interface,
            // so it follows later changes to BackgroundSuccessColor.
            var remarkHiddenBrush = new SfLinearGradientBrush();
            var startStop = new SfGradientStop();
            startStop.SetValue(SfGradientStop.OffsetProperty, 0d);
            ((Xamarin.Forms.Internals.IDynamicResourceHandler)startStop).SetDynamicResource(SfGradientStop.ColorProperty, "BackgroundSuccessColor");
            remarkHiddenBrush.GradientStops.Add(startStop);
            var endStop = new SfGradientStop();
            endStop.SetValue(SfGradientStop.OffsetProperty, 1d);
            ((Xamarin.Forms.Internals.IDynamicResourceHandler)endStop).SetDynamicResource(SfGradientStop.ColorProperty, "BackgroundSuccessColor");
            remarkHiddenBrush.GradientStops.Add(endStop);
            remarkHiddenTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundGradientProperty, Value = remarkHiddenBrush });
            // Unlike the gradient stops, this text colour is read once when the tree is built, so
            // later changes to the resource do not reach it.
            remarkHiddenTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = FindResource("InvertButtonTextColor") });
            remarksButton.Triggers.Add(remarkHiddenTrigger);
            remarkGrid.Children.Add(remarksButton);

            // The editor sits in row 1 and spans both columns, so it uses the full width. The
            // button stays alone in the Auto-width first column of row 0.
            var remarkLayout = new StackLayout { AutomationId = "entryProductRemarks" };
            Grid.SetRow(remarkLayout, 1);
            Grid.SetColumn(remarkLayout, 0);
            Grid.SetColumnSpan(remarkLayout, 2);
            remarkLayout.SetBinding(VisualElement.IsVisibleProperty, "IsLineItemPriceApprovalRemarkVisible");

            var remarkEditor = new Editor();
            // Editor text binds two-way by default, so typing writes back to
            // LineItemPriceApprovalRemark.
            remarkEditor.SetBinding(Editor.TextProperty, "LineItemPriceApprovalRemark");
            var remarkInputLayout = new SfTextInputLayout
            {
                Hint = Translate("Remark"),
                Style = (Style)FindResource("InputLayoutEditor"),
                InputView = remarkEditor
            };
            remarkLayout.Children.Add(remarkInputLayout);
            remarkGrid.Children.Add(remarkLayout);
            rootGrid.Children.Add(remarkGrid);

            // The separator's left and right margins of 11 and 16 match the remark grid's margins
            // and the price grid's padding, so all three sections line up.
            var separator = new BoxView
            {
                Margin = new Thickness(11d, 0d, 16d, 8d),
                Style = (Style)FindResource("Separator")
            };
            Grid.SetRow(separator, 2);
            rootGrid.Children.Add(separator);

            // Prices and approval buttons
            var priceGrid = new Grid
            {
                Padding = new Thickness(11d, 0d, 16d, 0d),
                Margin = new Thickness(0d, 0d, 0d, 4d),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                IsVisible = true
            };
            // The price grid fills the last row. Its Star column holds the price details, and its
            // Auto column holds the action buttons at their natural width.
            Grid.SetRow(priceGrid, 3);

            var priceDetailsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0d
            };
            Grid.SetColumn(priceDetailsGrid, 0);

            // Three Auto columns with no spacing keep the regular price, the arrow glyph and the
            // unit price side by side at their natural widths.
            var priceRowGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                ColumnSpacing = 0d
            };
            Grid.SetRow(priceRowGrid, 0);

            // The spans join in order. For example, with CurrencySymbol "$" and
            // ProductRegularPrice "12.50", the label reads "$ 12.50".
            var regularPriceText = new FormattedString();
            regularPriceText.Spans.Add(BoundSpan("CurrencySymbol"));
            regularPriceText.Spans.Add(new Span { Text = " " });
            regularPriceText.Spans.Add(BoundSpan("ProductRegularPrice"));
            var regularPriceLabel = new Label
            {
                Style = (Style)FindResource("LabelSecondary"),
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = regularPriceText
            };
            Grid.SetColumn(regularPriceLabel, 0);
            priceRowGrid.Children.Add(regularPriceLabel);

            var arrowLabel = new Label
            {
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE852",
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(arrowLabel, 1);
            priceRowGrid.Children.Add(arrowLabel);

            var unitPriceText = new FormattedString();
            unitPriceText.Spans.Add(BoundSpan("CurrencySymbol"));
            unitPriceText.Spans.Add(new Span { Text = " " });
            unitPriceText.Spans.Add(BoundSpan("ProductUnitPrice"));
            // The unit price is larger than the regular price and uses DangerColor. That colour is
            // read once when the tree is built, not tracked as a dynamic resource.
            var unitPriceLabel = new Label
            {
                FontSize = 16d,
                Style = (Style)FindResource("LabelMain"),
                TextColor = (Color)FindResource("DangerColor"),
                VerticalOptions = LayoutOptions.Center,
                FormattedText = unitPriceText
            };
            Grid.SetColumn(unitPriceLabel, 2);
            priceRowGrid.Children.Add(unitPriceLabel);
            priceDetailsGrid.Children.Add(priceRowGrid);

            // The caption comes from Translate, followed by fixed and bound spans. With a minimum
            // of "9.00", the label reads as the translated caption followed by " - $ 9.00".
            var minimumPriceText = new FormattedString();
            minimumPriceText.Spans.Add(new Span { Text = Translate("MinimumPrice") });
            minimumPriceText.Spans.Add(new Span { Text = " - " });
            minimumPriceText.Spans.Add(BoundSpan("CurrencySymbol"));
            minimumPriceText.Spans.Add(new Span { Text = " " });
            minimumPriceText.Spans.Add(BoundSpan("ProductMinimumPriceDisplay"));
            var minimumPriceLabel = new Label
            {
                FontSize = 10d,
                Style = (Style)FindResource("LabelSecondary"),
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = minimumPriceText
            };
            Grid.SetRow(minimumPriceLabel, 1);
            priceDetailsGrid.Children.Add(minimumPriceLabel);
            priceGrid.Children.Add(priceDetailsGrid);

            // The Auto first row holds the buttons at the top, and the Star second row takes any
            // remaining height below them.
            var actionGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            Grid.SetColumn(actionGrid, 1);

            var actionLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };
            Grid.SetRow(actionLayout, 0);

            var rejectButton = new SfButton();
            // The reject and approve buttons are built the same way: a bound command, the icon
            // font, a fixed width of 66, and a trigger that paints them when a selection flag is
            // true.
            rejectButton.SetBinding(SfButton.CommandProperty, "RejectItemCommand");
            rejectButton.FontFamily = (string)FindResource("FontArclight");
            rejectButton.FontSize = 16d;
            rejectButton.Style = (Style)FindResource("ButtonRoundedDefault");
            rejectButton.Text = "\uE85D";
            rejectButton.WidthRequest = 66d;
            // While IsRejectedSelected is true, the button takes DangerColor with white text. When
            // the flag turns false, the style's values return.
            var rejectedTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsRejectedSelected"),
                Value = "True"
            };
            rejectedTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource("DangerColor") });
            rejectedTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.White });
            rejectButton.Triggers.Add(rejectedTrigger);
            actionLayout.Children.Add(rejectButton);

            var approveButton = new SfButton { Margin = new Thickness(10d, 0d, 0d, 0d) };
            approveButton.SetBinding(SfButton.CommandProperty, "ApproveItemCommand");
            approveButton.FontFamily = (string)FindResource("FontArclight");
            approveButton.FontSize = 16d;
            approveButton.Style = (Style)FindResource("ButtonRoundedDefault");
            approveButton.Text = "\uE858";
            approveButton.WidthRequest = 66d;
            // This trigger works the same way for IsApprovedSelected, using DarkSuccessColor. The
            // two triggers are independent, so each button reflects only its own flag.
            var approvedTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsApprovedSelected"),
                Value = "True"
            };
            approvedTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource("DarkSuccessColor") });
            approvedTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.White });
            approveButton.Triggers.Add(approvedTrigger);
            actionLayout.Children.Add(approveButton);

            actionGrid.Children.Add(actionLayout);
            priceGrid.Children.Add(actionGrid);
            rootGrid.Children.Add(priceGrid);

            return rootGrid;
        }

        /// <summary>
        /// The page's own dictionary is checked first, then the application's. The application
        /// indexer throws for a missing key, and callers cast the result directly, so a wrong key
        /// or type fails while the template is being built.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Runs the markup extension directly with no service provider and casts its value to
        /// string, so a caption is fixed when the tree is built.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// The span has only its Text bound, so the path is resolved against the binding context
        /// the span takes from its label.
        /// </summary>
        private static Span BoundSpan(string path)
        {
            var span = new Span();
            span.SetBinding(Span.TextProperty, path);
            return span;
        }
    }
}
