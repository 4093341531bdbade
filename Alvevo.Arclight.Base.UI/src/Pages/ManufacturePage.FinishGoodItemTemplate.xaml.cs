/*
 * Builds in code the view tree for one finished-good row of the manufacture page, and returns its
 * root from LoadDataTemplate. A horizontal root holds a red error bar and a vertical content
 * stack, which in turn holds an error header, a separator, a three-row item grid and a closing
 * separator. Styles and colours are looked up through FindResource, which searches parentValues
 * and then the application resources, so parentValues must be assigned before LoadDataTemplate
 * runs. None of the bindings set a source, so they resolve against whatever binding context the
 * row receives. Taps on the item area go to EditFinishGoodCommand, and the remark button goes to
 * EditFinishGoodRemarksCommand.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ManufacturePage : BaseContentPage<ManufactureViewModel>
    {
        private sealed partial class FinishGoodItemTemplate
        {
            /// <summary>
            /// Elements searched in array order by FindResource; entries that are not VisualElement
            /// are skipped. It must be non-null before LoadDataTemplate, because the foreach over a
            /// null array throws NullReferenceException.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Creates a fresh set of views on every call, so rows share no view instances. Only
            /// the style and resource objects that FindResource returns are shared.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The 16-unit horizontal padding is what the error bar's negative left margin
                // cancels out.
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(16, 0),
                    Spacing = 0
                };

                // While the row's IsError binding matches "True", the root background follows the
                // DangerBackgroundColor dynamic resource. When the match ends, the trigger reverts
                // it.
                var errorTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("IsError"),
                    Value = "True"
                };
                errorTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("DangerBackgroundColor")
                });
                root.Triggers.Add(errorTrigger);

                var errorBar = new BoxView
                {
                    Style = (Style)FindResource("VerticalSeparator")
                };
                // Shown only in the error state. Hidden children of a StackLayout take no space,
                // so the content then starts directly after the root's 16-unit padding.
                errorBar.SetBinding(VisualElement.IsVisibleProperty, "IsError");
                errorBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");
                errorBar.WidthRequest = 5;
                // Margin trace: the left margin of -16 pulls the bar back to the root edge at x =
                // 0. The bar is 5 wide and has an 11 right margin, so the content still begins at
                // 0 + 5 + 11 = 16, the same as when the bar is hidden.
                errorBar.Margin = new Thickness(-16, 0, 11, 0);
                root.Children.Add(errorBar);

                var content = new StackLayout
                {
                    Padding = new Thickness(0, 8, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The header row appears only when IsError is set. EndAndExpand on the message
                // pushes it to the far end, after the icon and title.
                var errorHeader = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                errorHeader.SetBinding(VisualElement.IsVisibleProperty, "IsError");

                var errorIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("IconFontArclight"),
                    Text = "\uE885"
                };
                errorHeader.Children.Add(errorIcon);

                var errorTitle = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("LabelMainBold"),
                    Text = (string)new TranslateExtension { Text = "Error" }.ProvideValue(null)
                };
                errorHeader.Children.Add(errorTitle);

                var errorMessage = new Label
                {
                    AutomationId = "textFinishGoodErrorMessage",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("LabelMainBold")
                };
                // Text colour follows the DangerColor dynamic resource, so it tracks later changes
                // to that resource.
                errorMessage.SetDynamicResource(Label.TextColorProperty, "DangerColor");
                errorMessage.SetBinding(Label.TextProperty, "FinishGoodErrorMessage");
                errorHeader.Children.Add(errorMessage);

                content.Children.Add(errorHeader);
                // This separator sits between the error header and the product details.
                content.Children.Add(new BoxView { Style = (Style)FindResource("Separator") });

                // Three auto-height rows: product header in row 0, quantity and remark details in
                // row 1, raw-material total in row 2.
                var itemGrid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    Margin = new Thickness(0),
                    RowSpacing = 0
                };
                // Each call to CreateEditTap makes a separate recognizer. The labels and quantity
                // area below receive their own, and all of them bind the same command.
                itemGrid.GestureRecognizers.Add(CreateEditTap());

                // The star column takes the name stack. The auto column on the right sizes to the
                // 48 by 48 image border.
                var headerGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                Grid.SetRow(headerGrid, 0);

                var imageBorder = new SfBorder
                {
                    HeightRequest = 48,
                    HorizontalOptions = LayoutOptions.Center,
                    IsVisible = false,
                    Style = (Style)FindResource("SFBorderImage"),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 48
                };
                Grid.SetColumn(imageBorder, 1);
                var productImage = new CachedImage();
                // Image source comes from ProductImageUrl and is loaded through FFImageLoading's
                // CachedImage.
                productImage.SetBinding(CachedImage.SourceProperty, "ProductImageUrl");
                productImage.Style = (Style)FindResource("FFImageSize");
                imageBorder.Content = productImage;
                headerGrid.Children.Add(imageBorder);

                var nameStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 1,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameStack, 0);

                var skuLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "textProductSKU",
                    Style = (Style)FindResource("LabelSKU")
                };
                skuLabel.SetBinding(Label.TextProperty, "ProductSku");
                skuLabel.GestureRecognizers.Add(CreateEditTap());
                nameStack.Children.Add(skuLabel);

                var nameLabel = new Label
                {
                    AutomationId = "textProductName",
                    Style = (Style)FindResource("LabelProductName")
                };
                nameLabel.SetBinding(Label.TextProperty, "ProductName");
                nameLabel.GestureRecognizers.Add(CreateEditTap());
                nameStack.Children.Add(nameLabel);

                headerGrid.Children.Add(nameStack);
                itemGrid.Children.Add(headerGrid);

                // Three columns: two equal star columns and a fixed 60-unit column. The quantity
                // area uses column 0 and the remark button column 2.
                var detailGrid = new Grid
                {
                    Margin = new Thickness(0),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(60) }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(detailGrid, 1);

                // Auto column for the unit of measure, 2-star column for the quantity text.
                var quantityGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                    },
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(quantityGrid, 0);
                quantityGrid.GestureRecognizers.Add(CreateEditTap());

                // Spans both quantity columns and is added first, so it is drawn behind the unit
                // and quantity. This frames them as a single input-like field.
                var inputBorder = new SfBorder
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Style = (Style)FindResource("SFBorderInputField")
                };
                Grid.SetColumn(inputBorder, 0);
                Grid.SetColumnSpan(inputBorder, 2);
                quantityGrid.Children.Add(inputBorder);

                // The star column holds the unit label. The 1-unit column holds a vertical line
                // separating the unit from the quantity.
                var uomGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(1) }
                    },
                    ColumnSpacing = 0
                };
                Grid.SetColumn(uomGrid, 0);

                var uomLabel = new Label
                {
                    Style = (Style)FindResource("LabelCatalogUOM")
                };
                Grid.SetColumn(uomLabel, 0);
                uomLabel.SetBinding(Label.TextProperty, "Uom");
                uomGrid.Children.Add(uomLabel);

                var uomSeparator = new BoxView
                {
                    Style = (Style)FindResource("VerticalSeparator")
                };
                Grid.SetColumn(uomSeparator, 1);
                uomGrid.Children.Add(uomSeparator);

                quantityGrid.Children.Add(uomGrid);

                // Centred in the 2-star column so the quantity text stays in the middle of the
                // field.
                var quantityLabel = new Label
                {
                    AutomationId = "textQuantityContainer",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("LabelSecondary")
                };
                Grid.SetColumn(quantityLabel, 1);
                quantityLabel.SetBinding(Label.TextProperty, "QuantityText");
                quantityGrid.Children.Add(quantityLabel);

                detailGrid.Children.Add(quantityGrid);

                // Sits in the fixed 60-unit column. Its command binds to the row's
                // EditFinishGoodRemarksCommand, and its text is an icon-font glyph.
                var remarkButton = new SfButton
                {
                    AutomationId = "btnProductRemark"
                };
                Grid.SetColumn(remarkButton, 2);
                remarkButton.SetBinding(SfButton.CommandProperty, "EditFinishGoodRemarksCommand");
                remarkButton.HorizontalOptions = LayoutOptions.EndAndExpand;
                remarkButton.Style = (Style)FindResource("MainButtonRoundedDisabled");
                remarkButton.TextColor = Color.FromHex("#666666");
                remarkButton.Text = "\uE832";
                detailGrid.Children.Add(remarkButton);

                itemGrid.Children.Add(detailGrid);

                var totalLabel = new Label();
                // Shown only when IsTotalRawMaterialVisible is true. Otherwise the auto-height row
                // 2 collapses.
                totalLabel.SetBinding(VisualElement.IsVisibleProperty, "IsTotalRawMaterialVisible");
                Grid.SetRow(totalLabel, 2);
                totalLabel.AutomationId = "lbTotalRawMaterials";
                totalLabel.Style = (Style)FindResource("LabelSKU");
                totalLabel.SetBinding(Label.TextProperty, "TotalRawMaterialText");
                totalLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                itemGrid.Children.Add(totalLabel);

                content.Children.Add(itemGrid);
                // This closing separator divides this row from the next one in the list.
                content.Children.Add(new BoxView { Style = (Style)FindResource("Separator") });

                root.Children.Add(content);
                return root;
            }

            /// <summary>
            /// Returns a new recognizer per call, because each view needs its own instance. The
            /// binding has no source, so it resolves against the binding context of the element it
            /// is attached to.
            /// </summary>
            private static TapGestureRecognizer CreateEditTap()
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "EditFinishGoodCommand");
                return tap;
            }

            /// <summary>
            /// Returns the first match for the key from the Resources of the parentValues elements,
            /// in array order. Only each element's own Resources dictionary is checked here, not
            /// its ancestors.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // Falls back to application-wide resources when no parent holds the key. It
                // returns null when neither source has it, and the (Style) casts at the call sites
                // then yield a null Style instead of throwing.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
