/*
 * Builds the delivery page's add-ons and e-signature section in code and binds it to the page's
 * view model data. LoadAddonsAndSignatureTemplate stacks an add-ons control, a translated title
 * with a red asterisk, a dashed "click to sign" button and a result card showing the receiver's
 * name, the ESignatureReceiverIc value and the signature image. The button and the result card
 * bind to the same visibility flag with opposite meanings, so exactly one shows, and both run the
 * same popup command. Styles, colors and font sizes come from FindStaticResource, and visible text
 * comes from Translate.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.Controls;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        public EpodDeliveryFlowPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the section root typed as object. Child views inherit the root's binding
        /// context, so every relative binding path below resolves against the same object.
        /// </summary>
        private object LoadAddonsAndSignatureTemplate()
        {
            var root = new StackLayout { Spacing = 24d };
            // Binds to the DataContext property of the page's own binding context, not to the
            // binding context itself, so paths such as "CheckoutAddOns" and "SignatureImage" must
            // exist on that inner object.
            root.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            var addonsLayout = new StackLayout { Margin = new Thickness(0d), Spacing = 4d };
            var addonsControl = new BoCheckoutAddonsControl { HorizontalOptions = LayoutOptions.FillAndExpand };
            addonsControl.SetBinding(BoCheckoutAddonsControl.AddAttachmentCommandProperty, "ShowFilePickerCommand");
            addonsControl.SetBinding(BoCheckoutAddonsControl.CheckoutAddonsProperty, "CheckoutAddOns");
            addonsLayout.Children.Add(addonsControl);
            root.Children.Add(addonsLayout);

            var signatureLayout = new StackLayout { Margin = new Thickness(0d), Spacing = 4d };

            var titleText = new FormattedString();
            titleText.Spans.Add(new Span { Text = Translate("ESignature") });
            // The red " *" span follows the translated title within one label, so both parts wrap
            // and style together.
            titleText.Spans.Add(new Span { Text = " *", TextColor = Color.Red });
            var titleLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelMain"),
                FormattedText = titleText
            };
            signatureLayout.Children.Add(titleLabel);

            var signButton = new SfBorder
            {
                Padding = new Thickness(16d, 8d),
                HorizontalOptions = LayoutOptions.Start
            };
            // The inverse converter flips the flag: when IsESignatureResultVisible is false the
            // button shows and the result card hides, and when it is true the reverse holds.
            signButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsESignatureResultVisible", converter: (IValueConverter)FindStaticResource("InverseBoolConverter")));
            signButton.SetValue(TouchEffect.NativeAnimationProperty, true);
            signButton.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindStaticResource("RippleColor"));
            signButton.SetBinding(TouchEffect.CommandProperty, "OpenESignaturePopupCommand");
            // SfBorder takes its corner radius as a Thickness, so 4 gives every corner the same
            // radius.
            signButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4d));
            signButton.SetDynamicResource(SfBorder.BorderColorProperty, "PrimaryColor");
            // The dash pattern draws 3 units, then leaves a 4-unit gap, repeating around the
            // border.
            signButton.SetValue(SfBorder.DashArrayProperty, new double[] { 3d, 4d });

            var signLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("LabelMain"),
                FontSize = (double)FindStaticResource("FontSizeMedium"),
                Text = Translate("ClickHereToSign")
            };
            signLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            signButton.Content = signLabel;
            signatureLayout.Children.Add(signButton);

            var signatureResult = new SfBorder
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8d)
            };
            signatureResult.SetBinding(VisualElement.IsVisibleProperty, "IsESignatureResultVisible");
            // Tapping an existing signature opens the same popup as the sign button, so the
            // signature can be redone.
            signatureResult.SetBinding(TouchEffect.CommandProperty, "OpenESignaturePopupCommand");
            signatureResult.SetValue(TouchEffect.NativeAnimationProperty, true);
            signatureResult.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindStaticResource("RippleColor"));
            signatureResult.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4d));
            signatureResult.Style = (Style)FindStaticResource("SFBorderImage");

            var resultGrid = new Grid();
            // "*,Auto" gives column 0 the width the image column leaves over. Column 1 fits its
            // content, here the 100-wide image border, so long receiver text is truncated rather
            // than pushing the image off.
            resultGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto"));

            var receiverLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0d
            };
            Grid.SetColumn(receiverLayout, 0);

            var receiverNameLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelMain"),
                FontSize = (double)FindStaticResource("FontSizeMedium"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            receiverNameLabel.SetBinding(Label.TextProperty, "ESignatureReceiverName");
            receiverLayout.Children.Add(receiverNameLabel);

            var receiverIcLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelSecondary"),
                FontSize = (double)FindStaticResource("FontSizeMedium"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            receiverIcLabel.SetBinding(Label.TextProperty, "ESignatureReceiverIc");
            receiverLayout.Children.Add(receiverIcLabel);
            resultGrid.Children.Add(receiverLayout);

            var imageBorder = new SfBorder
            {
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 40d,
                WidthRequest = 100d
            };
            Grid.SetColumn(imageBorder, 1);
            imageBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4d));
            imageBorder.Style = (Style)FindStaticResource("SFBorderImage");
            imageBorder.SetValue(SfBorder.DashArrayProperty, new double[] { 3d, 4d });

            // AspectFill crops the signature to fill the fixed 100x40 box, and downsampling
            // decodes it at view size rather than full resolution.
            var signatureImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            signatureImage.SetBinding(CachedImage.SourceProperty, "SignatureImage");
            imageBorder.Content = signatureImage;
            resultGrid.Children.Add(imageBorder);

            signatureResult.Content = resultGrid;
            signatureLayout.Children.Add(signatureResult);

            root.Children.Add(signatureLayout);
            return root;
        }

        /// <summary>
        /// Checks the page's own resources first, so a page-level key overrides the
        /// application-wide one of the same name. Callers cast the result to Style, Color, double
        /// or IValueConverter, so the stored value must have that type.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Falls back to the application dictionary's indexer, which throws rather than
            // returning null when the key is absent.
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Calls the XAML translation markup extension directly with a null service provider,
            // so it must work without one. Its result is cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
