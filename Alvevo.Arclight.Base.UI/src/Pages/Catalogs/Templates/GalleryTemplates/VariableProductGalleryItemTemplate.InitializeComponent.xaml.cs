/*
 * Builds a catalog gallery product card in code: an image with a default fallback, product info,
 * quantity and free-of-charge rows with unit selectors, and an add-to-cart button. Item fields
 * bind to the card's binding context. Commands bind to the nearest ancestor catalog view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    public partial class VariableProductGalleryItemTemplate : ContentView
    {
        private void InitializeComponent()
        {
            object FindResource(string key)
            {
                if (Resources.TryGetValue(key, out var value))
                    return value;
                Application.Current?.Resources.TryGetValue(key, out value);
                return value;
            }

            string Translate(string key)
            {
                return (string)new TranslateExtension { Text = key }.ProvideValue(null);
            }

            Binding CatalogBinding(string path)
            {
                return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PellaDexCatalogViewModel)));
            }

            // Resources
            var productInfo = new ProductInfoGalleryView
            {
                Padding = new Thickness(10, 10, 10, 14)
            };
            productInfo.SetBinding(BindingContextProperty, new Binding("BindingContext", source: this));
            Resources.Add("productInfo", productInfo);
            Resources.Add("tabbedTemplate", new ControlTemplate(LoadTabbedTemplate));
            Resources.Add("productInfoTemplate", new ControlTemplate(LoadProductInfoTemplate));

            // Card
            var frame = new Frame
            {
                Margin = new Thickness(4),
                Padding = new Thickness(0),
                CornerRadius = 6f,
                Style = (Style)FindResource("BaseFrame"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var cardGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };

            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, CatalogBinding("SelectItemCommand"));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cardGrid.GestureRecognizers.Add(tapGesture);

            // Product image
            var productImage = new CachedImage
            {
                Style = (Style)FindResource("FFImageGallerySize")
            };
            productImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
            var noImageTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("ImageUrl", converter: (IValueConverter)FindResource("StringToVisibilityConverter")),
                Value = "False"
            };
            noImageTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.ProductDefaultImg.jpg")
            });
            noImageTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.AspectProperty,
                Value = Aspect.Fill
            });
            productImage.Triggers.Add(noImageTrigger);
            cardGrid.Children.Add(productImage);

            // Separator
            var separator = new Xamarin.Forms.Shapes.Line
            {
                HeightRequest = 2
            };
            Grid.SetRow(separator, 1);
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "VeryLightGray");
            cardGrid.Children.Add(separator);

            // Product info
            var productInfoHost = new ContentView
            {
                Content = (View)FindResource("productInfo"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(productInfoHost, 2);
            cardGrid.Children.Add(productInfoHost);

            // Order area
            var orderGrid = new Grid
            {
                Margin = new Thickness(0, -2, 0, 0),
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                Style = (Style)FindResource("BaseGrid")
            };
            Grid.SetRow(orderGrid, 3);

            // Quantity row
            var quantityGrid = new Grid
            {
                Padding = new Thickness(10, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                },
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            var quantityColumnsTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsAttributeOptionVisible"),
                Value = "False"
            };
            quantityColumnsTrigger.Setters.Add(new Setter
            {
                Property = Grid.ColumnDefinitionsProperty,
                Value = new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("0, *")
            });
            quantityGrid.Triggers.Add(quantityColumnsTrigger);

            var quantityBorder = new SfBorder
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Style = (Style)FindResource("SFBorderInputField")
            };
            Grid.SetColumnSpan(quantityBorder, 2);
            var hideBorderTrigger = new MultiTrigger(typeof(SfBorder));
            hideBorderTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("IsAttributeOptionEnabled", BindingMode.OneTime),
                Value = "False"
            });
            hideBorderTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("IsAttributeOptionVisible", BindingMode.OneTime),
                Value = "False"
            });
            hideBorderTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            });
            quantityBorder.Triggers.Add(hideBorderTrigger);
            quantityGrid.Children.Add(quantityBorder);

            var uomSelector = new ListSelector();
            uomSelector.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsAttributeOptionEnabled", BindingMode.OneTime));
            uomSelector.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAttributeOptionVisible", BindingMode.OneTime));
            uomSelector.SetBinding(ListSelector.ItemProperty, new Binding("."));
            uomSelector.SetBinding(ListSelector.ProductProperty, new Binding("Product"));
            uomSelector.SetBinding(ListSelector.SelectAttributeOptionPopupCommandProperty, CatalogBinding("SelectAttributeOptionPopupCommand"));
            uomSelector.SetBinding(ListSelector.SelectedValueProperty, new Binding("SelectedVisibleAttributeOption"));
            uomSelector.SetBinding(ListSelector.UomConversionItemsProperty, new Binding("UomConversionItems"));
            quantityGrid.Children.Add(uomSelector);

            var quantityStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Grid.SetColumn(quantityStack, 1);
            var quantityUpDown = new NumericUpDown
            {
                AutomationId = "entryProductQuantityGalleryView",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            quantityUpDown.SetValue(NumericUpDown.MinimumValueProperty, 0m);
            quantityUpDown.SetBinding(NumericUpDown.ValueProperty, new Binding("Quantity"));
            quantityStack.Children.Add(quantityUpDown);
            quantityGrid.Children.Add(quantityStack);
            orderGrid.Children.Add(quantityGrid);

            // Free-of-charge quantity row
            var focGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                },
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(focGrid, 1);
            focGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFocVisible", BindingMode.OneTime));
            var focColumnsTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsAttributeOptionVisible"),
                Value = "False"
            };
            focColumnsTrigger.Setters.Add(new Setter
            {
                Property = Grid.ColumnDefinitionsProperty,
                Value = new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("0, *")
            });
            focGrid.Triggers.Add(focColumnsTrigger);

            var focBorder = new SfBorder
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Style = (Style)FindResource("SFBorderInputField")
            };
            Grid.SetRow(focBorder, 1);
            Grid.SetColumnSpan(focBorder, 2);
            focGrid.Children.Add(focBorder);

            var focTitle = new Label
            {
                Style = (Style)FindResource("LabelInputTitle"),
                Text = Translate("FOCQuantity")
            };
            Grid.SetColumn(focTitle, 1);
            focGrid.Children.Add(focTitle);

            var focUomSelector = new ListSelector();
            Grid.SetRow(focUomSelector, 1);
            focUomSelector.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsAttributeOptionEnabled", BindingMode.OneTime));
            focUomSelector.SetValue(ListSelector.IsSecondaryUomSelectionProperty, true);
            focUomSelector.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAttributeOptionVisible", BindingMode.OneTime));
            focUomSelector.SetBinding(ListSelector.ItemProperty, new Binding("."));
            focUomSelector.SetBinding(ListSelector.ProductProperty, new Binding("Product"));
            focUomSelector.SetBinding(ListSelector.SelectAttributeOptionPopupCommandProperty, CatalogBinding("SelectAttributeOptionPopupCommand"));
            focUomSelector.SetBinding(ListSelector.SelectedValueProperty, new Binding("FocSelectedVisibleAttributeOption"));
            focUomSelector.SetBinding(ListSelector.UomConversionItemsProperty, new Binding("UomConversionItems"));
            focGrid.Children.Add(focUomSelector);

            var focQuantityStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Grid.SetRow(focQuantityStack, 1);
            Grid.SetColumn(focQuantityStack, 1);
            var focQuantityUpDown = new NumericUpDown
            {
                AutomationId = "entryFocProductQuantityGalleryView",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            focQuantityUpDown.SetValue(NumericUpDown.MinimumValueProperty, 0m);
            focQuantityUpDown.SetBinding(NumericUpDown.ValueProperty, new Binding("FocQuantity"));
            focQuantityStack.Children.Add(focQuantityUpDown);
            focGrid.Children.Add(focQuantityStack);
            orderGrid.Children.Add(focGrid);

            // Add to cart
            var addToCartButton = new SfButton
            {
                AutomationId = "btnAddToCartGalleryView",
                HeightRequest = 36,
                Style = (Style)FindResource("MainButton"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(addToCartButton, 2);
            addToCartButton.SetBinding(SfButton.CommandProperty, CatalogBinding("AddToCartCommand"));
            addToCartButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
            addToCartButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0, 0, 6, 6));
            var disabledButtonTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("CanAddToCart"),
                Value = "False"
            };
            disabledButtonTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = FindResource("ButtonDisabled")
            });
            addToCartButton.Triggers.Add(disabledButtonTrigger);

            var addToCartContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            var addToCartIcon = new Label
            {
                Style = (Style)FindResource("IconFontArclight"),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            addToCartIcon.SetBinding(Label.TextProperty, new Binding("AddToCartIcon"));
            addToCartContent.Children.Add(addToCartIcon);
            var addToCartLabel = new Label
            {
                Style = (Style)FindResource("LabelMain"),
                Text = Translate("AddToCart"),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            addToCartContent.Children.Add(addToCartLabel);
            addToCartButton.SetValue(SfButton.ContentProperty, addToCartContent);
            orderGrid.Children.Add(addToCartButton);

            cardGrid.Children.Add(orderGrid);
            frame.Content = cardGrid;
            Content = frame;
        }

        // Loaders of the "tabbedTemplate" and "productInfoTemplate" control templates: a tab holding the
        // product info, and the product info view following this card's item.
        private object LoadTabbedTemplate()
        {
            var tabView = new SfTabView { VerticalOptions = LayoutOptions.FillAndExpand };
            // Indexing Resources requires InitializeComponent to have registered
            // "productInfoTemplate" first, otherwise the lookup throws.
            tabView.Items.Add(new SfTabItem { Content = new ContentView { ControlTemplate = (ControlTemplate)Resources["productInfoTemplate"] } });
            return tabView;
        }

        private object LoadProductInfoTemplate()
        {
            var productInfoView = new ContentView { Content = (View)Resources["productInfo"] };
            productInfoView.SetBinding(BindingContextProperty, new Binding("BindingContext", source: this));
            return productInfoView;
        }
    }
}
