/*
 * Builds the visual tree for one location row in code. The row is a two-row grid: the first row
 * stacks a full-width highlight behind the row content, and the second row holds a thin separator.
 * The elements bind to the item's IsSelectedInStockOperationPage, Name and Code, so a single tree
 * follows whichever item is bound to it. Styles are looked up by key through FindResource, so
 * every key must already be in the application resources when LoadDataTemplate runs.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class DestinationsPage : BaseContentPage<DestinationsViewModel>
    {
        private sealed partial class LocationTemplate
        {
            /// <summary>
            /// Produces a fresh element tree on each call, so each row gets its own controls and
            /// bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid
                {
                    Padding = new Thickness(16d, 0d),
                    ColumnSpacing = 0d,
                    RowSpacing = 0d,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(1d) }
                    }
                };

                // The -16 horizontal margin cancels the root's 16-unit padding, so the background
                // reaches both edges of the row. It is added before the content in the same cell,
                // so it is drawn underneath it.
                var highlight = new SfBorder
                {
                    Margin = new Thickness(-16d, 0d),
                    Padding = new Thickness(0d),
                    BorderWidth = 0d
                };
                highlight.SetDynamicResource(SfBorder.BackgroundColorProperty, "FrameHighlightBackgroundColor");
                // The highlight shows only while the bound item is selected.
                highlight.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectedInStockOperationPage"));
                root.Children.Add(highlight);

                var content = new Grid
                {
                    Padding = new Thickness(0d, 10d),
                    ColumnSpacing = 2d,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var radio = new Label
                {
                    Margin = new Thickness(0d, 0d, 8d, 0d),
                    Style = (Style)FindResource("RadioButton")
                };
                Grid.SetColumn(radio, 0);
                // When the selection flag matches, the trigger swaps the radio label to the
                // selected style and tints its text. The label returns to its base style once the
                // flag no longer matches.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelectedInStockOperationPage"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.StyleProperty,
                    Value = FindResource("RadioButtonSelected")
                });
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new DynamicResource("FrameHighlightBorderColor")
                });
                radio.Triggers.Add(selectedTrigger);
                content.Children.Add(radio);

                // Column 1 is the star column, so the name and code take whatever width is left
                // between the radio and the type label.
                var texts = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(texts, 1);

                var nameLabel = new Label
                {
                    AutomationId = "textLocation",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("LabelMain")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                texts.Children.Add(nameLabel);

                var codeLabel = new Label
                {
                    Style = (Style)FindResource("LabelSecondary")
                };
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                texts.Children.Add(codeLabel);

                content.Children.Add(texts);

                var typeLabel = new Label
                {
                    Style = (Style)FindResource("LabelSecondaryBold"),
                    Text = (string)new TranslateExtension { Text = "LocationType" }.ProvideValue(null),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(typeLabel, 2);
                content.Children.Add(typeLabel);

                root.Children.Add(content);

                var separator = new BoxView
                {
                    Style = (Style)FindResource("Separator"),
                    VerticalOptions = LayoutOptions.End
                };
                // Row 1 is one unit high and the separator is anchored to its end, so it sits
                // along the bottom of each row.
                Grid.SetRow(separator, 1);
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Reads straight from Application.Current.Resources. A missing key makes the
            /// dictionary indexer throw, and the callers' Style casts also fail if a key holds
            /// something other than a Style.
            /// </summary>
            private static object FindResource(string key)
            {
                return Application.Current.Resources[key];
            }
        }
    }
}
