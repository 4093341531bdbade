/*
 * Builds, in code, the row layout for catalog items on this page. Each row is a grid holding a
 * truncated name label and an optional bordered image, with a separator line below it. Tapping the
 * grid runs the item's SelectItemCommand. All bindings are OneTime, so a row shows item values as
 * they were when it was bound.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;
using Xamarin.Forms;


namespace Alvevo.Arclight.Base.UI.Pages;

[MvxContentPagePresentation(WrapInNavigationPage = true)]
public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
{
    /// <summary>
    /// Xamarin.Forms calls the factory once for each row it creates, so rows never share views; the
    /// static field shares the template across page instances.
    /// </summary>
    private static readonly DataTemplate CatalogItemTemplate = new DataTemplate(LoadCatalogItemTemplate);

    public OrderPromptingCatalogPage()
    {
        InitializeComponent();
    }

    private static object LoadCatalogItemTemplate()
    {
        var root = new StackLayout();

        var grid = new Grid
        {
            Padding = new Thickness(16, 10, 16, 4),
            HeightRequest = 60,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        // The image column has a fixed width of 60, and the star column takes the rest of the row.
        // That rest bounds the label, which cuts off after two lines.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

        var tap = new TapGestureRecognizer();
        // The path is read from the row's BindingContext, which is the item.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", BindingMode.OneTime));
        grid.GestureRecognizers.Add(tap);

        var nameLabel = new Label
        {
            Margin = new Thickness(0),
            FontSize = 14,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(nameLabel, 0);
        nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
        nameLabel.SetBinding(Label.TextProperty, new Binding("CategoryDisplayName", BindingMode.OneTime));
        grid.Children.Add(nameLabel);

        var imageBorder = new SfBorder();
        Grid.SetColumn(imageBorder, 1);
        // Hiding the border leaves its fixed 60-unit column in place.
        imageBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageVisible", BindingMode.OneTime));
        imageBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");

        var image = new CachedImage();
        image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
        image.SetDynamicResource(VisualElement.StyleProperty, "FFImageSize");
        imageBorder.Content = image;
        grid.Children.Add(imageBorder);

        root.Children.Add(grid);

        var separator = new BoxView
        {
            Margin = new Thickness(16, 0)
        };
        separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
        root.Children.Add(separator);

        return root;
    }
}
