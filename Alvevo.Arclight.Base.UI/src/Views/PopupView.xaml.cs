/*
 * This is a bottom popup whose showing and hiding is driven by the bindable IsPopupVisible flag.
 * Setting it true fades in the background and slides up the popup on the main thread, then marks
 * the view as appeared and subscribes to a dismiss message; setting it false reverses each step.
 * IsPopupViewAppered stops repeated shows or hides from running the animation again. When the
 * hosted content wraps a CustomerDetails with GPS location updates enabled, the map is initialized
 * and a nested confirmation window is wired into that view model, which can open, cancel or
 * confirm a GPS capture.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupView : ContentView
    {
        public static readonly BindableProperty PopupContentProperty = BindableProperty.Create(nameof(PopupContent), typeof(View), typeof(PopupView));

        /// <summary>
        /// The default false and two-way binding let dismissals made inside the view write false
        /// back to the bound source; validateValue rejects null assignments.
        /// </summary>
        public static readonly BindableProperty IsPopupVisibleProperty = BindableProperty.Create(nameof(IsPopupVisible),
                                                                                                 typeof(bool),
                                                                                                 typeof(PopupView),
                                                                                                 false,
                                                                                                 defaultBindingMode: BindingMode.TwoWay,
                                                                                                 validateValue: (bindable, value) => value != null,
                                                                                                 propertyChanged: OnPropertyChanged);
                                                                                                 
        public static readonly BindableProperty DismissPopupCommandProperty = BindableProperty.Create(nameof(DismissPopupCommand), typeof(ICommand),
                                                                                                 typeof(PopupView), null,
                                                                                                 defaultBindingMode: BindingMode.TwoWay,
                                                                                                 propertyChanged: (bindable, oldValue, newValue) => ((PopupView)bindable).DismissPopupCommand = (ICommand)newValue);

        /// <summary>
        /// Flag for the nested confirmation window, changed here only through IsPopupWindowShown.
        /// </summary>
        public static readonly BindableProperty IsPopupWindowVisibleProperty = BindableProperty.Create(nameof(IsPopupWindowVisible), typeof(bool),
        typeof(PopupView), false, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Set true only after the appearing animation ends and set false on dismissal or after
        /// hiding; both OnPropertyChanged and the background tap handler check it.
        /// </summary>
        public bool IsPopupViewAppered { get; set; }

        /// <summary>
        /// Plain properties with localized defaults; they raise no change notification, so later
        /// assignments are not pushed to bindings.
        /// </summary>
        public string PopupWindowTitle { get; set; } = AppResource.ConfirmOverwriteLocation;

        public string PopupWindowMessage { get; set; } = AppResource.ConfirmOverwriteLocationMessage;
        public PopupView()
        {
            InitializeComponent();
        }

        public View PopupContent
        {
            get => (View)GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public bool IsPopupVisible
        {
            get => (bool)GetValue(IsPopupVisibleProperty);
            set => SetValue(IsPopupVisibleProperty, value);
        }
        
        public ICommand DismissPopupCommand
        {
            get => (ICommand)GetValue(DismissPopupCommandProperty);
            set => SetValue(DismissPopupCommandProperty, value);
        }
        public bool IsPopupWindowVisible
        {
            get => (bool)GetValue(IsPopupWindowVisibleProperty);
            set => SetValue(IsPopupWindowVisibleProperty, value);
        }
        /// <summary>
        /// Change handler for IsPopupVisible; the true and false branches mirror each other.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (PopupView)bindable;

            if ((bool)newvalue)
            {
                // Already shown, so the animation and message subscription are not repeated.
                if (control.IsPopupViewAppered)
                {
                    return;
                }

                // The CustomerDetails wiring runs before the animation and only when the content
                // is a ContentView whose Content is a CustomerDetails.
                if (control.PopupContent is ContentView contentView)
                {
                    if (contentView.Content is CustomerDetails customerDetails)
                    {
                        control.CustomerDetails = customerDetails;
                        if (customerDetails.SelectedUserItemViewModel.IsUpdateCustomerGpsLocationsEnable)
                        {
                            customerDetails.MapInitialize();
                            control.PopupWindowInitialize();
                        }
                    }
                }

                // The returned task is not awaited, so the property setter returns at once;
                // IsVisible, the flag and the subscription change only after the animation and the
                // delay finish.
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    await ExecuteAppearingAnimationAsync(control.GridBackground, control.Popup);

                    await Task.Delay(50);

                    control.IsVisible = true;

                    control.IsPopupViewAppered = true;

                    control.SubscribeToEvents();
                });
            }
            else
            {
                // A hide request for a view that never appeared is ignored.
                if (!control.IsPopupViewAppered)
                {
                    return;
                }
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    await ExecuteDisappearingAnimationAsync(control.GridBackground, control.Popup);

                    await Task.Delay(50);

                    control.IsVisible = false;

                    control.IsPopupViewAppered = false;

                    // Removing the subscription stops a later dismiss message from acting on a
                    // hidden popup.
                    control.UnsubscribeFromEvents();
                });
            }
        }
        /// <summary>
        /// Both animations run together for 333 ms: the background fades to opacity 1 and the popup
        /// returns to its untranslated position.
        /// </summary>
        private static async Task ExecuteAppearingAnimationAsync(View gridBackground, View popup)
        {
            await Task.WhenAll(
            gridBackground.FadeTo(1, 333, Easing.CubicIn),
            popup.TranslateTo(0, 0, 333, Easing.CubicOut));
        }

        private static async Task ExecuteDisappearingAnimationAsync(View gridBackground, View popup)
        {
            // The popup slides down by its own height while the background fades to 0, both over
            // 333 ms.
            await Task.WhenAll(
                popup.TranslateTo(0, popup.Height, 333, Easing.CubicOut),
                gridBackground.FadeTo(0, 333, Easing.CubicOut));
        }
        public void SubscribeToEvents()
        {
            // Any sender of this message, typed as object, triggers a dismissal of this instance.
            MessagingCenter.Subscribe<object>(this, "DimissBottomPopup", async (sender) =>
            {
                await DismissBottomPopupAsync();
            });
        }

        /// <summary>
        /// Setting IsPopupVisible to false runs the hide branch of OnPropertyChanged. The flag is
        /// cleared 50 ms later, which can be before the 333 ms animation has finished.
        /// </summary>
        private async Task DismissBottomPopupAsync()
        {
            IsPopupVisible = false;
            await Task.Delay(50);
            IsPopupViewAppered = false;
        }
        public void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "DimissBottomPopup");
        }
        private async void TapGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {
            if (!IsPopupViewAppered)
            {
                return;
            }

            // When a dismiss command is bound, it replaces the local dismissal entirely and the
            // view's own state is left untouched.
            if (DismissPopupCommand != null)
            {
                DismissPopupCommand.Execute(null);
                return;
            }
            IsPopupVisible = false;
            await Task.Delay(50);
            IsPopupViewAppered = false;
        }
        private void BorderGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {
            // Do Nothing
        }

        /// <summary>
        /// Each property read creates a new Command instance.
        /// </summary>
        public ICommand PopupWindowCancelCommand => new Command(() => { IsPopupWindowShown(false); });
        public ICommand PopupWindowConfirmCommand => new Command(() => { ConfirmCommandFunction(); });
        public ICommand ViewPopupWindowCommand => new Command(() => { IsPopupWindowShown(true); });

        /// <summary>
        /// Assigned only in OnPropertyChanged when the content is a CustomerDetails;
        /// PopupWindowInitialize and ConfirmCommandFunction dereference it.
        /// </summary>
        private CustomerDetails CustomerDetails { get; set; }

        private void PopupWindowInitialize()
        {
            // This gives the customer view model a way to open this view's confirmation window.
            CustomerDetails.SelectedUserItemViewModel.ViewPopupWindowCommand = ViewPopupWindowCommand;
        }

        /// <summary>
        /// Runs the view model's GPS capture command with a null parameter, then closes the
        /// confirmation window.
        /// </summary>
        private void ConfirmCommandFunction()
        {
            CustomerDetails.SelectedUserItemViewModel.CaptureGPSLocationCommand.Execute(null);
            IsPopupWindowShown(false);
        }

        private void IsPopupWindowShown(bool isPopupWindowVisible)
        {
            IsPopupWindowVisible = isPopupWindowVisible;
        }
    }
}
