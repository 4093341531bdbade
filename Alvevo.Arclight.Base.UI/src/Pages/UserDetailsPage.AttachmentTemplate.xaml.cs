/*
 * Builds in code the view shown for one attachment item: an 80 by 80 rounded frame holding a
 * rounded image or an icon label, with the file name beneath. The item's BindingContext supplies
 * ImageToDisplay, IsPdf and FileName. IsPdf switches between the two visuals: the icon shows when
 * it is true, and the image shows when it is false through InverseBoolConverter. A tap reaches two
 * places: the outer layout's recognizer calls ViewAttachment_Tapped, and a TouchEffect on the
 * frame runs ViewSelectedAttachmentCommand from the binding context of mediaAttachmentItems.
 * Styles, colours and the converter come from the page's Resources, so those keys must be present
 * there.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{        
    public partial class UserDetailsPage : BaseContentPage<UserDetailsViewModel>
    {
        /// <summary>
        /// Every call builds new view instances, so each item gets its own layout and bindings.
        /// </summary>
        private StackLayout LoadDataTemplate()
        {
            var attachmentTap = new TapGestureRecognizer();
            // Binding "." makes the recognizer's CommandParameter the attachment item itself, so
            // ViewAttachment_Tapped can read which item was tapped.
            attachmentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            attachmentTap.Tapped += ViewAttachment_Tapped;

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            image.SetBinding(CachedImage.SourceProperty, new Binding(path: "ImageToDisplay"));

            var imageBorder = new SfBorder
            {
                AutomationId = "imgProductImage",
                Margin = new Thickness (0, 4, 0, 0),
                HeightRequest = 45,
                WidthRequest = 45,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 0,
                CornerRadius = new Thickness(10),
                Style = (Style)Resources["SFBorderImage"],
                Content = image
            };
            // Both the border and the icon bind to the same IsPdf value, so only one of them is
            // visible at a time.
            imageBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPdf", converter: (Resources["InverseBoolConverter"] as IValueConverter)));

            var pdfIcon = new Label
            {
                Style = (Style)Resources["IconFontArclight"],
                Text = "\uE810",
                Margin = new Thickness (0, 4, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 24,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            pdfIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPdf"));

            var fileNameLabel = new Label
            {
                Style = (Style)Resources["LabelSecondary"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (0, 0, 0, 4),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 10,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // FileName wraps to at most two lines and is cut off at the end, so long names do not
            // push past the 80-unit frame.
            fileNameLabel.SetBinding(Label.TextProperty, new Binding(path: "FileName"));

            var frame = new Frame
            {
                Padding = new Thickness (0),
                BorderColor = (Color)Resources["VeryLightGray"],
                CornerRadius = 10,
                HeightRequest= 80,
                HorizontalOptions = LayoutOptions.Start,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 80,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 0,
                    Children =
                    {
                        imageBorder,
                        pdfIcon,
                        fileNameLabel
                    }
                }
            };
            // The path goes through the BindingContext of mediaAttachmentItems rather than the
            // item's own context. The command is therefore taken from that element's context,
            // while the parameter below still binds to the tapped item.
            frame.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.ViewSelectedAttachmentCommand", source: mediaAttachmentItems));
            frame.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
            frame.SetValue(TouchEffect.NativeAnimationProperty, true);
            frame.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)Resources["RippleColor"]);

            // The tap recognizer is on this outer layout rather than on the frame, so it sits
            // alongside the frame's TouchEffect.
            return new StackLayout
            {
                GestureRecognizers =
                {
                    attachmentTap
                },
                Children =
                {
                    frame
                }
            };
        }
    }
}
