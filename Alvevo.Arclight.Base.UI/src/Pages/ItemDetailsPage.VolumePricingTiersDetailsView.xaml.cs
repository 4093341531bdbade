/*
 * Builds the volume pricing section of the item details page in code and binds it to the view
 * model by property name. A header row holds the pricing text and icon, which together run the
 * details command on tap, plus a "View All" link that runs the mixed SKU command. Below the
 * header, a horizontally scrolling row shows one templated view per product image. Styles and
 * colours come from GetStaticResource, which checks page resources before application resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages;

[MvxContentPagePresentation(WrapInNavigationPage = true)]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
{
    public ItemDetailsPage()
    {
        // Loads the XAML, which fills the page-level Resources that GetStaticResource checks
        // first.
        InitializeComponent();
    }

    private View CreateVolumePricingTiersDetailsView()
    {
        var pricingLabel = new Label
        {
            Style = GetStaticResource<Style>("LabelMain"),
            VerticalOptions = LayoutOptions.Center
        };
        // String binding paths resolve against the view's BindingContext at runtime, so a
        // misspelled name only leaves the text blank instead of failing.
        pricingLabel.SetBinding(Label.TextProperty, "FirstVisibleVolumePricingText");

        var pricingIcon = new Label
        {
            Style = GetStaticResource<Style>("IconFontArclight"),
            Text = "\uE869",
            VerticalTextAlignment = TextAlignment.Center
        };

        var pricingDetails = new StackLayout
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            Orientation = StackOrientation.Horizontal
        };
        // The tap recognizer sits on the whole stack, so tapping either the label or the icon runs
        // the command.
        var showDetailsTap = new TapGestureRecognizer();
        showDetailsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMixedSkuVolumePricingDetailsCommand");
        pricingDetails.GestureRecognizers.Add(showDetailsTap);
        pricingDetails.Children.Add(pricingLabel);
        pricingDetails.Children.Add(pricingIcon);

        var viewAllLabel = new Label
        {
            AutomationId = "btnViewAllMixSkuDeals",
            Style = GetStaticResource<Style>("LabelSecondaryBold"),
            Text = "View All",
            TextColor = GetStaticResource<Color>("DarkSuccessColor"),
            VerticalTextAlignment = TextAlignment.Center
        };

        var viewAllIcon = new Label
        {
            Style = GetStaticResource<Style>("IconFontArclight"),
            Text = "\uE85C",
            TextColor = GetStaticResource<Color>("DarkSuccessColor"),
            VerticalTextAlignment = TextAlignment.Center
        };

        var viewAll = new StackLayout
        {
            HorizontalOptions = LayoutOptions.End,
            Orientation = StackOrientation.Horizontal,
            Spacing = 0d,
            VerticalOptions = LayoutOptions.Center
        };
        // Binds to IsEditMode on the context's Parent and passes it through InverseBoolConverter,
        // so visibility follows the converted value.
        viewAll.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Parent.IsEditMode", converter: GetStaticResource<IValueConverter>("InverseBoolConverter")));
        var viewAllTap = new TapGestureRecognizer();
        viewAllTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToMixSkuCommand");
        viewAll.GestureRecognizers.Add(viewAllTap);
        viewAll.Children.Add(viewAllLabel);
        viewAll.Children.Add(viewAllIcon);

        var header = new StackLayout
        {
            Orientation = StackOrientation.Horizontal
        };
        header.Children.Add(pricingDetails);
        header.Children.Add(viewAll);

        var images = new StackLayout
        {
            Orientation = StackOrientation.Horizontal
        };
        images.SetBinding(BindableLayout.ItemsSourceProperty, "DisplayMixedSkuProductImages");
        // BindableLayout creates one child per item in the bound collection, and each child comes
        // from CreateMixedSkuProductImageView.
        BindableLayout.SetItemTemplate(images, new DataTemplate(CreateMixedSkuProductImageView));

        // Wrapping the images in a horizontal ScrollView lets a long row scroll sideways instead
        // of being clipped.
        var imagesScroll = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = images
        };

        var content = new StackLayout
        {
            Padding = new Thickness(16d, 16d, 16d, -8d)
        };
        content.Children.Add(header);
        content.Children.Add(imagesScroll);

        var root = new StackLayout
        {
            Orientation = StackOrientation.Vertical
        };
        root.Children.Add(content);
        return root;
    }

    private T GetStaticResource<T>(string key)
    {
        // A page-level entry overrides an application entry with the same key.
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return (T)value;
        // Throws if the key is missing from the application resources, and the cast throws if the
        // value is not a T.
        return (T)Application.Current.Resources[key];
    }
}
