/*
 * Shows and hides a popup menu overlay driven by the bindable IsMenuVisible property. Setting it
 * true slides Popup up from one full height below its resting place while GridBackground fades in.
 * Setting it false reverses both. IsMenuViewAppered records that the opening animation has
 * finished, so close requests and background taps are ignored until then.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class MenuView : ContentView
    {
        public static readonly BindableProperty MenuContentProperty =
            BindableProperty.Create("MenuContent", typeof(View), typeof(MenuView), null, BindingMode.OneWay);
        /// <summary>
        /// TwoWay lets a background tap that sets IsMenuVisible to false flow back to the bound
        /// source. Validation rejects null, which could not be cast to bool in the change handler.
        /// </summary>
        public static readonly BindableProperty IsMenuVisibleProperty =
            BindableProperty.Create("IsMenuVisible", typeof(bool), typeof(MenuView), false, BindingMode.TwoWay, propertyChanged: OnPropertyChanged, validateValue: (bindable, value) =>
            {
                return value != null;
            });

        /// <summary>
        /// Becomes true only after the appearing animation and a further 50 ms delay complete.
        /// </summary>
        public bool IsMenuViewAppered { get; set; }

        public MenuView()
        {
            InitializeComponent();
        }
        public View MenuContent
        {
            get { return (View)GetValue(MenuContentProperty); }
            set { SetValue(MenuContentProperty, value); }
        }

        public bool IsMenuVisible
        {
            get { return (bool)GetValue(IsMenuVisibleProperty); }
            set { SetValue(IsMenuVisibleProperty, value); }
        }
        private static void OnPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as MenuView;
            var newValue = (bool) newvalue;
            if (newValue)
            {
                _ = Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Places the popup one height below its final position so TranslateTo(0, 0)
                    // slides it up into view; with Height 300 it starts at TranslationY 300.
                    control.Popup.TranslationY = control.Popup.Height;
                    control.IsVisible = true;
                    await ExecuteAppearingAnimationAsync(control.GridBackground, control.Popup);
                    await Task.Delay(50);
                    control.IsMenuViewAppered = true;
                });
            }
            else
            {
                // A hide request that arrives before the menu has finished appearing is dropped.
                if (!control.IsMenuViewAppered) return;
                _ = Device.InvokeOnMainThreadAsync(async () =>
                {
                    await ExecuteDisappearingAnimationAsync(control.GridBackground, control.Popup);
                    await Task.Delay(50);
                    // The view is hidden only after the slide-out ends, so the animation stays
                    // visible.
                    control.IsVisible = false;
                    control.IsMenuViewAppered = false;
                });
            }
        }

        private static async Task ExecuteAppearingAnimationAsync(Grid gridBackground, Syncfusion.XForms.Border.SfBorder popup)
        {
            await Task.WhenAll(
            gridBackground.FadeTo(1, 333, Easing.CubicIn),
            popup.TranslateTo(0, 0, 333, Easing.CubicOut));
        }

        private static async Task ExecuteDisappearingAnimationAsync(Grid gridBackground, Syncfusion.XForms.Border.SfBorder popup)
        {
            await Task.WhenAll(popup.TranslateTo(0, popup.Height, 333, Easing.CubicOut),
                    gridBackground.FadeTo(0, 333, Easing.CubicOut));
        }

        private async void TapGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {
            // Taps on the background do nothing until the opening animation has finished.
            if (!IsMenuViewAppered) return;
            IsMenuVisible = false;
            await Task.Delay(50);
            IsMenuViewAppered = false;
        }

        private void BorderGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {

        }
    }
}
