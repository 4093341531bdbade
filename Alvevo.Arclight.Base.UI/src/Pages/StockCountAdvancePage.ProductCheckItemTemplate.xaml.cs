/*
 * Builds in code the visual tree for one stock-count product check row: a three-column grid
 * holding an expiry-date picker button with a clear icon, a numeric quantity input, and add/remove
 * row buttons stacked in the same last column. Each row's data bindings resolve against the row
 * item itself. Commands come from the nearest ancestor whose binding context is a
 * StockCountAdvanceViewModel, so the page view model handles every action. Styling comes from
 * application resources, either read once by key or tracked as dynamic resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Icons;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Views;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountAdvancePage : BaseContentPage<StockCountAdvanceViewModel>
    {
        private sealed partial class ProductCheckItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Direct indexer lookups below cast the stored value, so a missing key or a
                // resource of another type throws while the template is being built;
                // SetDynamicResource calls instead follow later changes to those keys.
                var resources = Application.Current.Resources;

                // The grid is wrapped in a StackLayout, and that root is what the caller receives
                // as the template content.
                var root = new StackLayout();
                var grid = new Grid();
                // The two Star columns split whatever width the Auto column leaves, equally; the
                // Auto column is sized by the row buttons in column 2.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Expiry date column
                var expiryDateLayout = new StackLayout
                {
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Grid.SetColumn only stores an attached value, so setting it before the layout is
                // added to the grid is enough for the grid to place it.
                Grid.SetColumn(expiryDateLayout, 0);

                var expiryDateGrid = new Grid
                {
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // A single Star column means every child added without a column lands in column 0,
                // so the clear label below overlaps the button and sits at its right edge through
                // HorizontalOptions End.
                expiryDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var expiryDateButton = new SfButton { AutomationId = "btnExpiryDate" };
                // The command is looked up on the page view model found by walking up the
                // ancestors' binding contexts, not on the row item.
                expiryDateButton.SetBinding(SfButton.CommandProperty, new Binding("SelectExpiryDateCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountAdvanceViewModel))));
                // "." passes the row's own binding context, the item being edited, as the command
                // parameter.
                expiryDateButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                expiryDateButton.Style = (Style)resources["SFButtonFilterField"];
                expiryDateButton.SetBinding(SfButton.TextProperty, new Binding("ExpiryDateString"));
                expiryDateButton.SetDynamicResource(SfButton.TextColorProperty, "PrimaryLightColor");
                expiryDateGrid.Children.Add(expiryDateButton);

                var clearExpiryDateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 30,
                    FontSize = 12
                };
                // The clear icon is shown only while the row's IsClearExpiryDateEnable is true,
                // and it takes taps only while visible.
                clearExpiryDateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsClearExpiryDateEnable"));
                clearExpiryDateLabel.Style = (Style)resources["IconFontArclight"];
                // Glyph code rendered through the IconFontArclight style.
                clearExpiryDateLabel.Text = "\uE85D";
                clearExpiryDateLabel.TextColor = (Color)resources["LabelQuantityButtonColor"];

                var clearExpiryDateTap = new TapGestureRecognizer();
                // The tap is routed to the page view model the same way as the button command,
                // again with the row item as parameter.
                clearExpiryDateTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearExpiryDateCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountAdvanceViewModel))));
                clearExpiryDateTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                clearExpiryDateLabel.GestureRecognizers.Add(clearExpiryDateTap);
                expiryDateGrid.Children.Add(clearExpiryDateLabel);

                expiryDateLayout.Children.Add(expiryDateGrid);
                grid.Children.Add(expiryDateLayout);

                // Quantity column
                var quantityLayout = new StackLayout
                {
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(quantityLayout, 1);

                var quantityGrid = new Grid
                {
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var quantityBorder = new SfBorder
                {
                    HeightRequest = 30,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // The border and the numeric input share column 0 of quantityGrid, so the input is
                // drawn on top of the bordered background.
                Grid.SetColumn(quantityBorder, 0);
                quantityBorder.Style = (Style)resources["SFBorderInputField"];
                quantityGrid.Children.Add(quantityBorder);

                var quantityInput = new NumericUpDown
                {
                    AutomationId = "textCountQuantity",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The minimum is set as a decimal literal, 0m, before the Quantity binding is
                // attached.
                quantityInput.SetValue(NumericUpDown.MinimumValueProperty, 0m);
                quantityInput.SetBinding(NumericUpDown.ValueProperty, new Binding("Quantity"));
                quantityGrid.Children.Add(quantityInput);

                quantityLayout.Children.Add(quantityGrid);
                grid.Children.Add(quantityLayout);

                // Add row button
                var addRowButton = new SfButton();
                // The add button is bound straight to IsLastOfGroup, while the remove button binds
                // the same flag through the InverseBoolConverter resource; both occupy column 2.
                addRowButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLastOfGroup"));
                addRowButton.SetBinding(SfButton.CommandProperty, new Binding("AddNewRowProductCheckItemCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountAdvanceViewModel))));
                // Unlike the other commands, the parameter here is the enclosing group view model,
                // found as the nearest ancestor binding context of type
                // ProductCheckItemGroupViewModel, so this template has to be hosted inside such a
                // group.
                addRowButton.SetBinding(SfButton.CommandParameterProperty, new Binding(".",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProductCheckItemGroupViewModel))));
                Grid.SetColumn(addRowButton, 2);
                addRowButton.VerticalOptions = LayoutOptions.End;
                addRowButton.SetDynamicResource(SfButton.BorderColorProperty, "ArcLightBlue");
                addRowButton.BorderWidth = 1;
                addRowButton.FontFamily = (string)resources["FontArclight"];
                addRowButton.FontSize = (double)resources["FontArclightSize"];
                addRowButton.CornerRadius = (Thickness)resources["CornerRadius"];
                addRowButton.SetDynamicResource(SfButton.BackgroundColorProperty, "ArcLightBlueBackground");
                // Height and width both take TextInputHeightDefault, so the button is square and
                // updates if that resource changes.
                addRowButton.SetDynamicResource(VisualElement.HeightRequestProperty, "TextInputHeightDefault");
                addRowButton.SetDynamicResource(VisualElement.WidthRequestProperty, "TextInputHeightDefault");
                addRowButton.Text = "\uE84B";
                addRowButton.SetDynamicResource(SfButton.TextColorProperty, "ArcLightBlue");
                grid.Children.Add(addRowButton);

                // Remove row button
                var removeRowButton = new SfButton();
                removeRowButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLastOfGroup",
                    converter: (IValueConverter)resources["InverseBoolConverter"]));
                // Removal goes to the page view model with the row item itself as parameter, in
                // contrast to adding, which passes the group.
                removeRowButton.SetBinding(SfButton.CommandProperty, new Binding("RemoveProductCheckItemCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountAdvanceViewModel))));
                removeRowButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                Grid.SetColumn(removeRowButton, 2);
                removeRowButton.VerticalOptions = LayoutOptions.End;
                // The Danger resources give the remove button its own colours, kept separate from
                // the ArcLightBlue set on the add button.
                removeRowButton.SetDynamicResource(SfButton.BorderColorProperty, "DangerColor");
                removeRowButton.BorderWidth = 1;
                removeRowButton.FontFamily = (string)resources["FontArclight"];
                removeRowButton.FontSize = (double)resources["FontArclightSize"];
                removeRowButton.CornerRadius = (Thickness)resources["CornerRadius"];
                removeRowButton.SetDynamicResource(SfButton.BackgroundColorProperty, "DangerBackgroundColor");
                removeRowButton.SetDynamicResource(VisualElement.HeightRequestProperty, "TextInputHeightDefault");
                removeRowButton.SetDynamicResource(VisualElement.WidthRequestProperty, "TextInputHeightDefault");
                removeRowButton.Text = "\uE863";
                removeRowButton.SetDynamicResource(SfButton.TextColorProperty, "DangerColor");
                grid.Children.Add(removeRowButton);

                root.Children.Add(grid);
                return root;
            }
        }
    }
}
