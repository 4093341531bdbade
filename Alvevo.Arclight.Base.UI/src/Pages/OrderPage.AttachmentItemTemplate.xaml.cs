/*
 * Builds, in code, the item template for an order's attachments. Each item is a 24×24 rounded
 * frame holding either a cached image bound to ImageToDisplay or a font icon, picked by the item's
 * IsPdf flag. Styles, colours and the converter come from GetResource, which checks the page's
 * resources before the application's.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation( WrapInNavigationPage = true )]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
        private DataTemplate CreateAttachmentItemTemplate()
        {
            // The factory runs once per realised item, and each item is the binding context, so
            // the binding paths below resolve against that attachment.
            return new DataTemplate( () =>
            {
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // DownsampleToViewSize decodes the image at the view's size rather than its full
                // size, which keeps memory small for 24-pixel thumbnails.
                image.SetBinding( CachedImage.SourceProperty, "ImageToDisplay" );

                var imageBorder = new SfBorder
                {
                    AutomationId = "imgProductImage",
                    HeightRequest = 24d,
                    WidthRequest = 24d,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BorderWidth = 0d,
                    CornerRadius = new Thickness( 10d ),
                    Style = (Style)GetResource( "SFBorderImage" ),
                    Content = image
                };
                // The pdf icon binds IsPdf directly, while the image border binds the same flag
                // through the InverseBoolConverter resource.
                imageBorder.SetBinding( VisualElement.IsVisibleProperty,
                    new Binding( "IsPdf", converter: (IValueConverter)GetResource( "InverseBoolConverter" ) ) );

                var pdfIcon = new Label
                {
                    Style = (Style)GetResource( "IconFontArclight" ),
                    Text = "\uE810",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 24d,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                pdfIcon.SetBinding( VisualElement.IsVisibleProperty, "IsPdf" );

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 0d
                };
                content.Children.Add( imageBorder );
                content.Children.Add( pdfIcon );

                // IsClippedToBounds with CornerRadius 10 clips the stacked content to the frame's
                // rounded 24×24 bounds.
                return new Frame
                {
                    Padding = new Thickness( 0d ),
                    BorderColor = (Color)GetResource( "VeryLightGray" ),
                    CornerRadius = 10f,
                    HorizontalOptions = LayoutOptions.Start,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 24d,
                    WidthRequest = 24d,
                    Content = content
                };
            } );
        }

        /// <summary>
        /// Page-level entries win over application ones. A key missing from both fails at the
        /// application dictionary's indexer, and a wrongly typed value fails at the caller's cast.
        /// </summary>
        private object GetResource( string key )
        {
            if( Resources != null && Resources.TryGetValue( key, out var value ) )
                return value;

            return Application.Current.Resources[key];
        }
    }
}
