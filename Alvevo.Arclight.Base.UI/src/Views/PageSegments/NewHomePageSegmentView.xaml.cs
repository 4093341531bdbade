/*
 * Toggles a supplier dropdown on a Xamarin.Forms home page segment with a set of coordinated
 * animations. Taps, the command and the public method all go to EnableSupplierDropdown, which uses
 * the dropdown's IsVisible to choose opening or closing. Each direction runs 250 ms animations in
 * parallel on the dropdown, the backdrop, the supplier info and its close button, the customer
 * info and the notification bell. A private flag ignores requests made while a transition is
 * running. InputTransparent switches stop hidden layers from catching touches.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class NewHomePageSegmentView : BaseSimpleContentView
    {
        /// <summary>
        /// Set at the start of each transition and cleared at its end. While it is true, open and
        /// close requests return at once, so a tap during an animation is dropped, not queued.
        /// </summary>
        private bool IsSupplierDropdownAnimationEnable { get; set; } = false;

        /// <summary>
        /// A new Command is built each time this property is read; each one calls the same toggle.
        /// </summary>
        public ICommand EnableSupplierDropdownCommand => new Command(() => EnableSupplierDropdown());

        public NewHomePageSegmentView()
        {
            InitializeComponent();
            // The dropdown starts far above its resting place and hidden, so the first opening
            // slides it down to Y 0.
            this.supplierDropdown.TranslationY = -1000;
            this.supplierDropdown.IsVisible = false;
            // While the dropdown is closed, its parent and backdrop let touches pass through to
            // the content below.
            this.supplierDropdownParent.InputTransparent = this.supplierDropdownBackdrop.InputTransparent = true;
            // The backdrop starts invisible; opening fades it to 0.3.
            this.backdrop.Opacity = 0;
            this.backdrop.InputTransparent = true;
        }

        private void CloseSupplierDropdownTapped(object sender, EventArgs e)
        {
            CloseSupplierDropdownAsync();
        }

        private void InitializeView()
        {
            this.supplierDropdown.TranslationY = -1000;
            this.supplierDropdown.IsVisible = false;
            this.supplierDropdownParent.InputTransparent = this.supplierDropdownBackdrop.InputTransparent = true;
            this.backdrop.Opacity = 0;
            this.backdrop.InputTransparent = true;
        }

        private void EnableSupplierDropdownTapped(object sender, EventArgs e)
        {
            EnableSupplierDropdown();
        }

        public void EnableSupplierDropdown()
        {
            // IsVisible acts as the open state. It turns true when opening starts and false only
            // after the closing animations finish.
            if (!this.supplierDropdown.IsVisible)
                OpenSupplierDropdownAsync();
            else
                CloseSupplierDropdownAsync();
        }

        /// <summary>
        /// These async void wrappers let the event handlers start a transition without waiting for
        /// it.
        /// </summary>
        private async void OpenSupplierDropdownAsync()
            => await ExecuteSupplierDropdownAppearingAnimationAsync();
        
        private async void CloseSupplierDropdownAsync()
            => await ExecuteSupplierDropdownDissapearingAnimationBeginAsync();
        
        private async Task ExecuteSupplierDropdownAppearingAnimationAsync()
        {
            if (IsSupplierDropdownAnimationEnable)
                return;

            IsSupplierDropdownAnimationEnable = true;

            // Supplier info ignores taps during the transition and takes them again after a 10 ms
            // delay at the end.
            this.supplierInfo.InputTransparent = true;

            // The dropdown is shown and its layers take input before the animations start, so the
            // slide-in can be seen.
            this.supplierDropdown.IsVisible = true;
            this.supplierDropdownParent.InputTransparent = this.supplierDropdownBackdrop.InputTransparent = false;

            // All run at the same time for 250 ms each. The dropdown slides in, supplier info
            // shifts right, and the customer info and bell shrink away.
            await Task.WhenAll(
                  this.supplierDropdown.TranslateTo(0, 0, 250, Easing.CubicInOut),
                  this.supplierDropdown.FadeTo(1, 250, Easing.CubicInOut),
                  ExecuteBackdropAppearingAnimationAsync(),
                  ExecuteSupplierInfoCloseBtnAppearingAnimationAsync(),
                  ExecuteSupplierInfoAppearingAnimationAsync(),
                  ExecuteCustomerInfoDissapearingAnimationBeginAsync(),
                  ExecuteNotificationBellDissapearingAnimationBeginAsync()
            );

            await this.supplierDropdown.TranslateTo(0, 0, 250, Easing.CubicInOut);
            await this.supplierDropdown.FadeTo(1, 250, Easing.CubicInOut);

            await Task.Delay(10);
            this.supplierInfo.InputTransparent = false;

            IsSupplierDropdownAnimationEnable = false;
        }
      

        private async Task ExecuteSupplierDropdownDissapearingAnimationBeginAsync()
        {
            if (IsSupplierDropdownAnimationEnable)
                return;

            IsSupplierDropdownAnimationEnable = true;

            this.supplierInfo.InputTransparent = true;

            // The dropdown slides up by its own height. For example, a Height of 300 ends at Y
            // -300, and the next opening translates it back to 0.
            await Task.WhenAll(
                  this.supplierDropdown.FadeTo(0, 250, Easing.CubicInOut),
                  this.supplierDropdown.TranslateTo(0, -this.supplierDropdown.Height, 250, Easing.CubicInOut),
                  ExecuteBackdropDissapearingAnimationBeginAsync(),
                  ExecuteSupplierInfoCloseBtnDissapearingAnimationBeginAsync(),
                  ExecuteSupplierInfoDissapearingAnimationBeginAsync(),
                  ExecuteCustomerInfoAppearingAnimationAsync(),
                  ExecuteNotificationBellAppearingAnimationAsync()
            );

            // The dropdown is hidden only after the fade finishes, so the fade stays visible.
            this.supplierDropdown.IsVisible = false;
            this.supplierDropdownParent.InputTransparent = this.supplierDropdownBackdrop.InputTransparent = true;

            await Task.Delay(10);
            this.supplierInfo.InputTransparent = false;

            IsSupplierDropdownAnimationEnable = false;
        }

        private async Task ExecuteBackdropAppearingAnimationAsync()
        {
            // The backdrop takes input before it fades in, so taps during the fade land on it.
            this.backdrop.InputTransparent = false;
            await this.backdrop.FadeTo(0.3, 250, Easing.CubicInOut);
        }

        private async Task ExecuteBackdropDissapearingAnimationBeginAsync()
        {
            await this.backdrop.FadeTo(0, 250, Easing.CubicInOut);
            // Input is released only once the backdrop is fully clear.
            this.backdrop.InputTransparent = true;
        }

        private async Task ExecuteCustomerInfoAppearingAnimationAsync()
            => await Task.WhenAll(
                  this.customerInfo.FadeTo(1, 250, Easing.CubicInOut),
                  this.customerInfo.ScaleTo(1, 250, Easing.CubicInOut)
            );

        /// <summary>
        /// Scaling to 0 together with the fade shrinks the element to nothing; the appearing pair
        /// restores scale 1.
        /// </summary>
        private async Task ExecuteCustomerInfoDissapearingAnimationBeginAsync()
            => await Task.WhenAll(
                  this.customerInfo.FadeTo(0, 250, Easing.CubicInOut),
                  this.customerInfo.ScaleTo(0, 250, Easing.CubicInOut)
            );

        private async Task ExecuteNotificationBellAppearingAnimationAsync()
            => await Task.WhenAll(
                  this.notificationBell.FadeTo(1, 250, Easing.CubicInOut),
                  this.notificationBell.ScaleTo(1, 250, Easing.CubicInOut)
            );

        private async Task ExecuteNotificationBellDissapearingAnimationBeginAsync()
            => await Task.WhenAll(
                  this.notificationBell.FadeTo(0, 250, Easing.CubicInOut),
                  this.notificationBell.ScaleTo(0, 250, Easing.CubicInOut)
            );


        private async Task ExecuteSupplierInfoAppearingAnimationAsync()
        {
            // Shifts right by 1.5 times the close button's font size, rounded. For example,
            // FontSize 14 gives 14 + 7 = 21 units, which makes room for the button.
            await this.supplierInfo.TranslateTo(
                  Math.Round(supplierInfoCloseBtn.FontSize + (supplierInfoCloseBtn.FontSize * 0.5)),
                  0,
                  250,
                  Easing.CubicInOut
            );
        }

        private async Task ExecuteSupplierInfoDissapearingAnimationBeginAsync()
        {
            await this.supplierInfo.TranslateTo(0, 0, 250, Easing.CubicInOut);
        }

        private async Task ExecuteSupplierInfoCloseBtnAppearingAnimationAsync()
        {
            // The button is made visible before fading in; the closing path hides it only after
            // the fade-out.
            this.supplierInfoCloseBtn.IsVisible = true;
            await this.supplierInfoCloseBtn.FadeTo(1, 250, Easing.CubicInOut);
        }

        private async Task ExecuteSupplierInfoCloseBtnDissapearingAnimationBeginAsync()
        {
            await this.supplierInfoCloseBtn.FadeTo(0, 250, Easing.CubicInOut);
            this.supplierInfoCloseBtn.IsVisible = false;
        }

    }
}
