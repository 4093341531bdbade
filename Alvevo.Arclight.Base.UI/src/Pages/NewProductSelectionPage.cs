/*
 * Builds, in code, the view for one product entry: a tappable stack holding a two-row grid, with
 * the SKU line above the display name, an image and add button in a right-hand column spanning
 * both rows, and a separator underneath. Every data binding is relative to the binding context the
 * returned view receives, except the two commands, which are resolved on the nearest ancestor
 * whose binding context is a NewProductSelectionViewModel and receive the item itself as
 * parameter. Styles and the converter are fetched by key through FindStaticResource, which
 * searches page resources before application resources.
 */
using System;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.Graphics;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.Core.Icons;
using Xamarin.Forms.StateSquid;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
        /// <summary>
        /// Each call returns a fresh view tree, so no controls are shared between entries.
        /// </summary>
        private View CreateProductSelectionItemView()
        {
            var itemLayout = new StackLayout
            {
                Padding = new Thickness(16d, 4d),
                Spacing = 0d
            };

            // A tap anywhere on the stack, padding included, runs ShowProductDetailsCommand, which
            // the item's own context doesn't hold, hence the ancestor search.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                "ShowProductDetailsCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewProductSelectionViewModel))));
            // Path "." passes the whole bound item as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            itemLayout.GestureRecognizers.Add(tapGesture);

            // Column 0 takes the leftover width, column 1 sizes to the image and button; both rows
            // size to their content.
            var contentGrid = new Grid
            {
                Padding = new Thickness(0d, 10d),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,auto"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto"),
                RowSpacing = 1d
            };

            var actionLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };
            // Spanning both rows in column 1 keeps the image and button beside both text lines,
            // pinned top-right by the End/Start options.
            Grid.SetRowSpan(actionLayout, 2);
            Grid.SetColumn(actionLayout, 1);

            var imageBorder = new SfBorder();
            // OneTime reads the value once when the context is applied; later changes to
            // IsImageVisible or ImageUrl won't update the view.
            imageBorder.SetBinding(IsVisibleProperty, new Binding("IsImageVisible", BindingMode.OneTime));
            imageBorder.Style = (Style)FindStaticResource("SFBorderImage");

            var productImage = new CachedImage();
            productImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
            productImage.Style = (Style)FindStaticResource("FFImageSize");
            imageBorder.Content = productImage;
            actionLayout.Children.Add(imageBorder);

            var addButton = new SfButton
            {
                Margin = new Thickness(0d)
            };
            addButton.SetBinding(SfButton.CommandProperty, new Binding(
                "SelectProductCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewProductSelectionViewModel))));
            addButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
            addButton.HeightRequest = 60d;
            // The button shows only while Parent.IsSelectionMode is false; being OneTime, a later
            // mode change won't toggle it.
            addButton.SetBinding(IsVisibleProperty, new Binding(
                "Parent.IsSelectionMode",
                BindingMode.OneTime,
                (IValueConverter)FindStaticResource("InverseBoolConverter")));
            addButton.Style = (Style)FindStaticResource("ButtonAddToCartSmall");
            addButton.Text = "\uE81B";
            addButton.WidthRequest = 60d;
            actionLayout.Children.Add(addButton);
            contentGrid.Children.Add(actionLayout);

            var skuLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(skuLayout, 0);

            var skuLabel = new Label();
            skuLabel.Style = (Style)FindStaticResource("LabelSKU");

            // With ProductSku "A100" and option "Red" the label reads "A100 | Red"; the attribute
            // span uses the default binding mode, so it follows later changes to
            // SelectedVisibleAttributeOption.
            var formattedSku = new FormattedString();
            var skuSpan = new Span();
            skuSpan.SetBinding(Span.TextProperty, new Binding("ProductSku", BindingMode.OneTime));
            formattedSku.Spans.Add(skuSpan);
            formattedSku.Spans.Add(new Span { Text = " | " });
            var attributeSpan = new Span();
            attributeSpan.SetBinding(Span.TextProperty, new Binding("SelectedVisibleAttributeOption"));
            formattedSku.Spans.Add(attributeSpan);
            skuLabel.FormattedText = formattedSku;

            skuLayout.Children.Add(skuLabel);
            contentGrid.Children.Add(skuLayout);

            var nameLabel = new Label();
            Grid.SetRow(nameLabel, 1);
            nameLabel.Style = (Style)FindStaticResource("LabelProductName");
            nameLabel.SetBinding(Label.TextProperty, new Binding("ProductDisplayName", BindingMode.OneTime));
            nameLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            contentGrid.Children.Add(nameLabel);

            itemLayout.Children.Add(contentGrid);

            var separator = new BoxView();
            separator.Style = (Style)FindStaticResource("Separator");
            itemLayout.Children.Add(separator);

            return itemLayout;
        }

        /// <summary>
        /// A page key overrides an application key of the same name; when neither holds the key the
        /// result is null, which callers' casts pass on as a null style or converter.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // The null-conditional avoids an exception when no current Application exists.
            var appResources = Xamarin.Forms.Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
