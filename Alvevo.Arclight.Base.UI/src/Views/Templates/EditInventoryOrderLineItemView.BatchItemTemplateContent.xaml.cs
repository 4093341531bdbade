/*
 * Builds, in code, the visual content for one batch row of the line-item editor and resolves the
 * styles and colors it needs. CreateBatchItemTemplateContent makes a swipeable row: the visible
 * part shows the row's BatchNumber and Count, and a right-side swipe item carries a delete
 * control. FindStaticResource does every style and color lookup, checking this view's resources
 * before the application's.
 */
using System;
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class EditInventoryOrderLineItemView : ContentView
    {
        private View CreateBatchItemTemplateContent()
        {
            var deleteTapGesture = new TapGestureRecognizer();
            // The command path is resolved against this view itself, while the parameter "."
            // passes the row's own binding context, so the command receives the specific batch
            // item to delete.
            deleteTapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("IEditInventoryOrderLineItemViewModelParent.DeleteScannedBatchNumberCommand", source: this));
            deleteTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var deleteLabel = new Label
            {
                AutomationId = "btnDeleteBatch",
                Style = (Style)FindStaticResource("IconFontArclight"),
                Text = "\uE863",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 100d
            };
            // The gesture is attached to the label, so the tap that triggers the command is the
            // tap on the label's area.
            deleteLabel.GestureRecognizers.Add(deleteTapGesture);

            var deleteLayout = new StackLayout
            {
                BackgroundColor = (Color)FindStaticResource("DangerColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            deleteLayout.Children.Add(deleteLabel);

            var deleteItem = new SwipeItemView
            {
                Content = deleteLayout
            };

            // Items in RightItems are revealed when the row is swiped from right to left.
            var rightItems = new SwipeItems();
            rightItems.Add(deleteItem);

            var batchNumberLabel = new Label
            {
                AutomationId = "textBatchNumber",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindStaticResource("LabelMainBold")
            };
            // This binding and the Count binding below are resolved against whatever
            // BindingContext the returned view receives.
            batchNumberLabel.SetBinding(Label.TextProperty, new Binding("BatchNumber"));

            var countSpan = new Span();
            countSpan.SetBinding(Span.TextProperty, new Binding("Count"));

            var quantityText = new FormattedString();
            quantityText.Spans.Add(countSpan);

            var batchQuantityLabel = new Label
            {
                AutomationId = "textBatchQuantity",
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)FindStaticResource("LabelSecondary"),
                FormattedText = quantityText
            };

            var rowLayout = new StackLayout
            {
                Padding = new Thickness(0d, 8d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };
            rowLayout.Children.Add(batchNumberLabel);
            rowLayout.Children.Add(batchQuantityLabel);

            var separator = new BoxView
            {
                Margin = new Thickness(0d),
                Style = (Style)FindStaticResource("Separator")
            };

            var contentLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0d
            };
            contentLayout.Children.Add(rowLayout);
            contentLayout.Children.Add(separator);

            var swipeView = new SwipeView
            {
                RightItems = rightItems,
                Content = contentLayout
            };

            return swipeView;
        }

        /// <summary>
        /// Returns the value from this view's Resources if present, otherwise from
        /// Application.Current's, otherwise null. A null result makes the Style casts yield null,
        /// but the (Color) cast for DangerColor would throw.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
                return localValue;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;

            return null;
        }
    }
}
