/*
 * Defines the customer details view's bindable properties and its static map marker templates.
 * Changing either the select-customer command or the selected user calls
 * UpdateIsChangeButtonVisible. Each template builds a marker from an embedded SVG resource through
 * CreateMarker.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using FFImageLoading.Svg.Forms;
using System.Reactive.Linq;
using Syncfusion.SfMaps.XForms;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class CustomerDetails : ContentView
    {
        /// <summary>
        /// Property-changed callback shared with SelectedUserItemViewModelProperty, so changing
        /// either one runs the same handler.
        /// </summary>
        public static readonly BindableProperty SelectCustomerCommandProperty = BindableProperty.Create(nameof(SelectCustomerCommand), typeof(ICommand), typeof(CustomerDetails), null, BindingMode.OneWay, propertyChanged: UpdateIsChangeButtonVisible);

        public static readonly BindableProperty SelectedUserItemViewModelProperty = BindableProperty.Create(nameof(SelectedUserItemViewModel), typeof(SelectedUserItemViewModel), typeof(CustomerDetails), null, BindingMode.OneWay, propertyChanged: UpdateIsChangeButtonVisible);

        public static readonly BindableProperty IsChangeButtonVisibleProperty = BindableProperty.Create(nameof(IsChangeButtonVisible), typeof(bool), typeof(CustomerDetails), null, BindingMode.TwoWay, validateValue: (_, value) => value != null);

        /// <summary>
        /// The factory runs for every marker the map creates, so each marker gets its own image
        /// instance.
        /// </summary>
        private static readonly DataTemplate CustomerMarkerTemplate = new DataTemplate(() =>
            CreateMarker(new Thickness(0, 0, 0, 40), 40, "resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.LightRedMapMarker.svg"));

        private static readonly DataTemplate CurrentLocationMarkerTemplate = new DataTemplate(() =>
            CreateMarker(new Thickness(0, 0, 1, 0), 60, "resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.CurrentLocationMarker.svg"));

        /// <summary>
        /// Centers a square SVG image of the given size and margin, then wraps it in a single-cell
        /// Grid.
        /// </summary>
        private static Grid CreateMarker(Thickness margin, double size, string source)
        {
            var marker = new SvgCachedImage
            {
                Margin = margin,
                HeightRequest = size,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = size
            };
            // The converter turns the resource URI string into an ImageSource, which is assigned
            // through the base CachedImage source property.
            marker.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source));

            var grid = new Grid();
            grid.Children.Add(marker);
            return grid;
        }
    }
}
