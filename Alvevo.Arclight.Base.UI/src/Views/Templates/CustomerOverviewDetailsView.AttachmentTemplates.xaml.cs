/*
 * Builds two item templates in code for the customer details view and declares its three bindable
 * properties. Each template wraps a CachedImage in an SfBorder, using resources fetched through
 * FindStaticResource. That method checks the view's own dictionary before the application's. A
 * change to either SelectCustomerCommand or SelectedUserItemViewModel calls
 * UpdateIsChangeButtonVisible.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class CustomerOverviewDetailsView
    {
        /// <summary>
        /// Registered under a literal name rather than nameof. Like
        /// SelectedUserItemViewModelProperty, every change to it reruns
        /// UpdateIsChangeButtonVisible.
        /// </summary>
        public static readonly BindableProperty SelectCustomerCommandProperty = BindableProperty.Create
            (propertyName: "SelectCustomerCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(CustomerOverviewDetailsView),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: UpdateIsChangeButtonVisible);

        public static readonly BindableProperty SelectedUserItemViewModelProperty = BindableProperty.Create
        (
            propertyName: nameof(SelectedUserItemViewModel),
            returnType: typeof(SelectedUserItemViewModel),
            declaringType: typeof(CustomerOverviewDetailsView),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: UpdateIsChangeButtonVisible
        );

        /// <summary>
        /// The validateValue delegate rejects null, so setting null here throws instead of being
        /// stored. The TwoWay default lets a binding target write the value back to its source.
        /// </summary>
        public static readonly BindableProperty IsChangeButtonVisibleProperty = BindableProperty.Create
        (
            propertyName: nameof(IsChangeButtonVisible),
            returnType: typeof(bool),
            declaringType: typeof(CustomerOverviewDetailsView),
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: (_, value) => value != null
        );

        /// <summary>
        /// The view's own resources win over application resources with the same key. If the key is
        /// in neither, the application dictionary's indexer throws.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The DataTemplate factory runs once per item, so each item gets new Frame, StackLayout,
        /// SfBorder and image instances. None of these views are shared between items.
        /// </summary>
        private DataTemplate CreateImageToUploadTemplate() => new DataTemplate(() =>
        {
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Binds by string path, so the item's property must be named exactly
            // ImageToUploadPath.
            image.SetBinding(CachedImage.SourceProperty, "ImageToUploadPath");

            var border = new SfBorder
            {
                AutomationId = "imgProductImage",
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 0,
                CornerRadius = new Thickness(10),
                Style = (Style)FindStaticResource("SFBorderImage"),
                Content = image
            };

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
            };
            stack.Children.Add(border);

            return new Frame
            {
                Padding = new Thickness(0),
                BorderColor = (Color)FindStaticResource("VeryLightGray"),
                CornerRadius = 10,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40,
                Content = stack
            };
        });

        /// <summary>
        /// Unlike the upload template, this one fixes the 40 by 40 size on the image itself and
        /// adds no Frame.
        /// </summary>
        private DataTemplate CreateAttachmentImageTemplate() => new DataTemplate(() =>
        {
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HeightRequest = 40,
                WidthRequest = 40
            };
            image.SetBinding(CachedImage.SourceProperty, nameof(MediaAttachmentItemViewModel.ImageUrl));

            return new SfBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindStaticResource("SFBorderImage"),
                VerticalOptions = LayoutOptions.Start,
                Content = image
            };
        });
    }
}
