/*
 * Builds, in code, the per-item view used for each scanned batch on the barcode scanner page. Each
 * item is a swipe view: swiping reveals a red delete label on the right, and the body shows a
 * separator, the batch number, and a count followed by a variation text. BatchNumber and Count
 * bind to the item's own binding context. The two commands and DisplayedVariation bind to the page
 * view model, which is found by searching ancestors.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Page to scan barcode for batch
    /// </summary>
    public partial class NewBatchBarcodeScannerPage : BaseContentPage<NewBatchBarcodeScannerViewModel>
    {
        /// <summary>
        /// Builds a new control tree on every call, so items never share views or gesture
        /// recognizers.
        /// </summary>
        object LoadDataTemplate()
        {
            // Walks up the visual tree to the first ancestor whose BindingContext is a
            // NewBatchBarcodeScannerViewModel. Bindings without this source resolve against the
            // item's own context.
            var viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewBatchBarcodeScannerViewModel));

            var swipeView = new SwipeView();

            // SwipeView.RightItems
            var deleteContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Uses a dynamic resource, so the background follows the DangerColor resource if it is
            // replaced at runtime.
            deleteContent.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");

            var btnDelete = new Label
            {
                AutomationId = "btnDelete",
                Text = "\uE863",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 100d
            };
            btnDelete.SetDynamicResource(VisualElement.StyleProperty, "IconFontArclight");

            var deleteTapGestureRecognizer = new TapGestureRecognizer();
            deleteTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteScannedBatchCommand", source: viewModelSource));
            // The "." path passes the whole item as the command parameter, which tells the view
            // model which batch to delete.
            deleteTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            btnDelete.GestureRecognizers.Add(deleteTapGestureRecognizer);
            deleteContent.Children.Add(btnDelete);

            var deleteItemView = new SwipeItemView
            {
                Content = deleteContent
            };
            var swipeItems = new SwipeItems();
            swipeItems.Add(deleteItemView);
            // Only right items are set, so the delete action appears only from that side.
            swipeView.RightItems = swipeItems;

            // SwipeView.Content
            var contentLayout = new StackLayout
            {
                Spacing = 0d
            };

            var separator = new BoxView
            {
                Margin = new Thickness(16d, 0d)
            };
            // The 16 horizontal margin lines the separator up with the row's 16 padding.
            separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
            contentLayout.Children.Add(separator);

            var rowLayout = new StackLayout
            {
                Padding = new Thickness(16d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };
            var rowTapGestureRecognizer = new TapGestureRecognizer();
            rowTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowBatchQuantityPopupCommand", source: viewModelSource));
            // The row tap also passes the item itself, here to the quantity popup command.
            rowTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            rowLayout.GestureRecognizers.Add(rowTapGestureRecognizer);

            var textBatchNumber = new Label
            {
                AutomationId = "textBatchNumber",
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            textBatchNumber.SetDynamicResource(VisualElement.StyleProperty, "LabelMainBold");
            textBatchNumber.SetBinding(Label.TextProperty, new Binding("BatchNumber"));
            rowLayout.Children.Add(textBatchNumber);

            var textCount = new Label
            {
                AutomationId = "textCount",
                HorizontalOptions = LayoutOptions.End
            };
            textCount.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");

            var countSpan = new Span();
            countSpan.SetBinding(Span.TextProperty, new Binding("Count"));
            var spaceSpan = new Span
            {
                Text = " "
            };
            var variationSpan = new Span();
            // This span uses the page view model rather than the item, so every row shows the same
            // variation text after its own count, e.g. "3" + " " + "kg" gives "3 kg".
            variationSpan.SetBinding(Span.TextProperty, new Binding("DisplayedVariation", source: viewModelSource));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(countSpan);
            formattedText.Spans.Add(spaceSpan);
            formattedText.Spans.Add(variationSpan);
            textCount.FormattedText = formattedText;
            rowLayout.Children.Add(textCount);

            contentLayout.Children.Add(rowLayout);
            // The separator sits above the row inside the swipe content, so it moves with the row
            // when swiped.
            swipeView.Content = contentLayout;

            return swipeView;
        }
    }
}
