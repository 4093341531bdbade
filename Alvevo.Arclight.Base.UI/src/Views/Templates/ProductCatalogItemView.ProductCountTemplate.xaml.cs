/*
 * Builds, in code, a DataTemplate for a product count row: a grid holding a stack of two formatted
 * count labels in a stretching column and a small rounded image in an auto-sized column, followed
 * by a separator line. Styles are attached by dynamic resource key, so they are looked up in the
 * app's resources at runtime and follow later changes to those resources.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/Templates/ProductCatalogItemView.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ProductCatalogItemView : Xamarin.Forms.ContentView
    {
        private static DataTemplate CreateProductCountTemplate()
        {
            // The factory lambda runs each time the template is realized, so every templated item
            // gets its own fresh view tree.
            return new DataTemplate(() =>
            {
                var countLabels = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // Column 0 has a star width, so the labels take whatever width the image column
                // leaves.
                Grid.SetColumn(countLabels, 0);
                countLabels.Children.Add(CreateProductCountLabel());
                // Each call returns a new Label, since one view instance cannot be a child in two
                // places.
                countLabels.Children.Add(CreateProductCountLabel());

                var image = new FFImageLoading.Forms.CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                image.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty,
                    new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(""));

                // These values are set locally, so they take precedence over the same properties
                // in the SFBorderImage style.
                var imageBorder = new SfBorder
                {
                    HeightRequest = 30d,
                    WidthRequest = 30d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    BorderWidth = 0d,
                    CornerRadius = new Thickness(10d),
                    Content = image
                };
                Grid.SetColumn(imageBorder, 1);
                imageBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");

                var row = new Grid();
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The auto column sizes to the 30-unit-wide border.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.Children.Add(countLabels);
                row.Children.Add(imageBorder);

                var separator = new BoxView
                {
                    Margin = new Thickness(0d, 8d)
                };
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");

                var root = new StackLayout();
                root.Children.Add(row);
                root.Children.Add(separator);
                return root;
            });
        }

        private static Label CreateProductCountLabel()
        {
            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span { Text = "10" });
            // The leading space keeps the second span from running into the first span's text.
            formattedText.Spans.Add(new Span { Text = " Products" });

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FormattedText = formattedText
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelSKU");
            return label;
        }
    }
}
