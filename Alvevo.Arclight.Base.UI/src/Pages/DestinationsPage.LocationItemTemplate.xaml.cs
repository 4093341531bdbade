/*
 * Builds in code the visual tree for one location row: a two-row grid whose first row stacks a
 * full-width highlight border under a horizontal line of a radio-style label and the location's
 * name and code, and whose second row is a one-unit separator. The highlight's visibility and the
 * radio label's look both follow the item's IsSelectedInStockOperationPage flag, so the returned
 * grid needs a LocationItemViewModel-shaped binding context. Styles come from
 * FindTemplateResource, which looks in the page's resources first and the application's second.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class DestinationsPage : BaseContentPage<DestinationsViewModel>
    {
        #region Events

        #endregion

        #region Constructors

        #endregion

        #region Templates

        private object LoadLocationItemTemplate()
        {
            var grid = new Grid
            {
                Padding = new Thickness(16, 0),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The second row is exactly one unit tall so it holds only the separator line.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // The -16 horizontal margin cancels the grid's 16 padding, so the highlight spans the
            // full row width while the content stays inset.
            var highlight = new SfBorder
            {
                Margin = new Thickness(-16, 0),
                Padding = new Thickness(0),
                BorderWidth = 0
            };
            highlight.SetDynamicResource(SfBorder.BackgroundColorProperty, "FrameHighlightBackgroundColor");
            highlight.SetBinding(VisualElement.IsVisibleProperty, nameof(LocationItemViewModel.IsSelectedInStockOperationPage));
            // Added before the content stack in the same cell, so the highlight is drawn behind
            // the text.
            grid.Children.Add(highlight);

            var row = new StackLayout
            {
                Padding = new Thickness(0, 12),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            var radio = new Label
            {
                Margin = new Thickness(0, 0, 12, 0),
                Style = (Style)FindTemplateResource("RadioButton")
            };
            // While the bound flag matches Value, the setters below replace the label's Style and
            // TextColor; when it stops matching, the label returns to the plain RadioButton style.
            var selectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(LocationItemViewModel.IsSelectedInStockOperationPage)),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = FindTemplateResource("RadioButtonSelected")
            });
            // A DynamicResource value keeps the selected color in step with later changes to that
            // resource key.
            selectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new DynamicResource("FrameHighlightBorderColor")
            });
            radio.Triggers.Add(selectedTrigger);
            row.Children.Add(radio);

            var texts = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var nameLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindTemplateResource("LabelMain")
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(LocationItemViewModel.Name));
            texts.Children.Add(nameLabel);

            var codeLabel = new Label
            {
                Style = (Style)FindTemplateResource("LabelSecondary")
            };
            codeLabel.SetBinding(Label.TextProperty, nameof(LocationItemViewModel.Code));
            texts.Children.Add(codeLabel);

            row.Children.Add(texts);
            grid.Children.Add(row);

            var separator = new BoxView();
            Grid.SetRow(separator, 1);
            separator.Style = (Style)FindTemplateResource("Separator");
            // End alignment keeps the separator on the bottom edge of its one-unit row.
            separator.VerticalOptions = LayoutOptions.End;
            grid.Children.Add(separator);

            return grid;
        }

        /// <summary>
        /// Page resources take precedence, so a page can override an application-wide style under
        /// the same key.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Returns null when there is no current application; a key missing from the
            // application dictionary makes the indexer throw.
            return Application.Current?.Resources[key];
        }

        #endregion
    }
}
