/*
 * Shows and hides a popup overlay driven by the bindable IsPopupWindowVisible flag. Setting it
 * true slides the Popup border up from below its own height while GridBackground fades in, and
 * setting it false reverses both before hiding the whole view. The animations are dispatched to
 * the main thread from the static property-changed callback. A tap on the background can also
 * dismiss the popup, depending on IsPopupWindowBackgroudDismissEnable.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupWindowView : ContentView
    {
        public static readonly BindableProperty IsPopupWindowBackgroudDismissEnableProperty = BindableProperty.Create(nameof(IsPopupWindowBackgroudDismissEnable), typeof(bool), typeof(PopupWindowView), true, BindingMode.OneWay);
        public static readonly BindableProperty PopupWindowContentProperty = BindableProperty.Create(nameof(PopupWindowContent), typeof(View), typeof(PopupWindowView), null, BindingMode.OneWay);
        /// <summary>
        /// Two-way so that a dismissal made inside the view, such as a background tap, flows back
        /// to the bound source. The validator rejects null, and OnPropertyChanged starts the show
        /// or hide animation.
        /// </summary>
        public static readonly BindableProperty IsPopupWindowVisibleProperty = BindableProperty.Create(nameof(IsPopupWindowVisible), typeof(bool), typeof(PopupWindowView), false, BindingMode.TwoWay, (bindable, value) => value != null, OnPropertyChanged);

        public PopupWindowView()
        {
            InitializeComponent();
        }

        public bool IsPopupWindowBackgroudDismissEnable
        {
            get => (bool)GetValue(IsPopupWindowBackgroudDismissEnableProperty);
            set => SetValue(IsPopupWindowBackgroudDismissEnableProperty, value);
        }

        public View PopupWindowContent
        {
            get => (View)GetValue(PopupWindowContentProperty);
            set => SetValue(PopupWindowContentProperty, value);
        }

        public bool IsPopupWindowVisible
        {
            get => (bool)GetValue(IsPopupWindowVisibleProperty);
            set => SetValue(IsPopupWindowVisibleProperty, value);
        }

        static void OnPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (PopupWindowView)bindable;
            if ((bool)newvalue)
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Moving the popup down by its own height before the view becomes visible
                    // makes it start off-screen, so it slides up rather than appearing at its
                    // final spot.
                    control.Popup.TranslationY = control.Popup.Height;
                    control.IsVisible = true;
                    await ExecuteAppearingAnimationAsync(control.GridBackground, control.Popup);
                });
            }
            else
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    // The view is hidden only after the animation completes; hiding it first would
                    // cut the slide and fade short.
                    await ExecuteDisappearingAnimationAsync(control.GridBackground, control.Popup);
                    control.IsVisible = false;
                });
            }
        }

        static async Task ExecuteAppearingAnimationAsync(Grid gridBackground, Syncfusion.XForms.Border.SfBorder popup)
        {
            // Both animations run together for 333 ms, fading the background to full opacity and
            // moving the popup back to its layout position.
            await Task.WhenAll
            (
                gridBackground.FadeTo(1, 333, Easing.CubicIn),
                popup.TranslateTo(0, 0, 333, Easing.CubicOut)
            );
        }

        static async Task ExecuteDisappearingAnimationAsync(Grid gridBackground, Syncfusion.XForms.Border.SfBorder popup)
        {
            await Task.WhenAll
            (
                 popup.TranslateTo(0, popup.Height, 333, Easing.CubicOut),
                 gridBackground.FadeTo(0, 333, Easing.CubicOut)
            );
        }

        private async void TapGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {
            // When background dismissal is disabled, taps on the background do nothing.
            if (IsPopupWindowBackgroudDismissEnable)
            {
                IsVisible = false;
                // Setting this false also writes back through the two-way binding and invokes
                // OnPropertyChanged.
                IsPopupWindowVisible = false;
                await ExecuteDisappearingAnimationAsync(GridBackground, Popup);
            }
        }

        private void BorderGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {
        }
    }
}
