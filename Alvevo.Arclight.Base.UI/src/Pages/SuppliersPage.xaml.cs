/*
 * Code-behind for the suppliers page that slides a bottom update panel, with two dimmed backdrops,
 * in and out, and on appearing may add a diagnostics switch to the menu. The panel's state is kept
 * both in _isPanelOn and in the view model's IsUpdatePromptVisible, and each change path writes
 * both before it animates. Both the view model handler and the toggle handler route through
 * UpdateUpdatePromptVisibilityAsync. That method is async void, so callers don't wait and
 * animations can overlap.
 */
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SuppliersPage : BaseContentPage<SuppliersViewModel>
    {
        private bool _isPanelOn;
        /// <summary>
        /// Duration in milliseconds used by the slide and fade animations.
        /// </summary>
        private readonly uint _transitionSpeed = 300;
        public SuppliersPage()
        {
            InitializeComponent();
            // With _isPanelOn still false this runs the hide path, so the panel and backdrops end
            // up invisible.
            UpdateUpdatePromptVisibilityAsync(_isPanelOn);
            
            // Puts the panel 100 units down, the same offset the hide animation slides to, so the
            // first show slides up from there.
            ForceUpdatePanel.TranslationY = 100;
        }

        private void AddDiagnosticsMenuButtonBasedOnEmail()
        {
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            // A null id becomes empty, so both Contains checks below run safely and the first one
            // fails.
            var email = sessionService.AzureUserId ?? "";

            // Both substring tests must hold for the switch to be added.
            var isAlveVoUser = email.Contains("@alvevo");
            var isNotCatchUser = !email.Contains("catchall");

            if(isAlveVoUser && isNotCatchUser)
            {
                var preferences = Mvx.IoCProvider.Resolve<IFastPreferencesService>();
                // The stored flag, defaulting to false, sets the switch's starting state and label
                // text.
                var isDiagnosticsEnabled = preferences.Get("IsDiagnosticsEnabled", false);

                var diagnosticsText = isDiagnosticsEnabled
                    ? "Diagnostics: Enabled"
                    : "Diagnostics: Disabled";

                var diagnosticsSwitch = new Switch
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    IsToggled = isDiagnosticsEnabled
                };

                var diagnosticsLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Gray,
                    FontSize = 14,
                    Text = diagnosticsText,
                };

                var diagnosticsStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        diagnosticsSwitch,
                        diagnosticsLabel
                    }
                };

                menuStack.Children.Add(diagnosticsStackLayout);

                diagnosticsSwitch.Toggled += (sender, args) =>
                {
                    // The new value is the negation of the stored preference rather than the
                    // switch's own state from args.
                    var isDiagnosticsEnabled = !preferences.Get("IsDiagnosticsEnabled", false);

                    preferences.Set("IsDiagnosticsEnabled", isDiagnosticsEnabled);

                    diagnosticsLabel.Text = isDiagnosticsEnabled
                        ? "Diagnostics: Enabled"
                        : "Diagnostics: Disabled";
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the email check added nothing, the stack keeps its count and the check runs again
            // on the next appearance.
            if (menuStack.Children.Count > 1)
            {
                // We don't do to many checks because there might be many other menu buttons added
                // and we don't want to add the diagnostics menu button multiple times
                return;
            }

            AddDiagnosticsMenuButtonBasedOnEmail();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Mirrors view model changes into the field, so the toggle handler and the check after
            // the hide animation see the current state.
            this.OnChanged(ViewModel, () => ViewModel.IsUpdatePromptVisible, () =>
            {
                _isPanelOn = ViewModel.IsUpdatePromptVisible;

                UpdateUpdatePromptVisibilityAsync(ViewModel.IsUpdatePromptVisible);
            });
        }

        void ToggleUpdatePromptVisibility(object sender, EventArgs e)
        {
            _isPanelOn = !_isPanelOn;

            // Writes the view model first, then animates from the same value.
            ViewModel.IsUpdatePromptVisible = _isPanelOn;

            UpdateUpdatePromptVisibilityAsync(_isPanelOn);
        }

        private async void UpdateUpdatePromptVisibilityAsync(bool isUpdatePromptVisible)
        {
            if (isUpdatePromptVisible)
            {
                // Shows all three elements before fading, since a hidden element would not be seen
                // during the animation.
                ForceUpdatePanel.IsVisible = isUpdatePromptVisible;
                ForceUpdatePanelBg.IsVisible = isUpdatePromptVisible;
                ForceUpdatePanelBgTopBar.IsVisible = isUpdatePromptVisible;

                // reset to be transparent
                ForceUpdatePanelBg.Opacity = 0;
                ForceUpdatePanelBgTopBar.Opacity = 0;
                ForceUpdatePanel.Opacity = 0;

                // Backdrops fade to 0.4 opacity over 300 ms while the panel fades in over 100 ms
                // and slides from its offset back to 0.
                await Task.WhenAll(
                    ForceUpdatePanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    ForceUpdatePanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    ForceUpdatePanel.FadeTo(1, 100, Easing.CubicInOut),
                    ForceUpdatePanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                );
            }
            else
            {
                await Task.WhenAll(
                    ForceUpdatePanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    ForceUpdatePanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    ForceUpdatePanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    ForceUpdatePanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut)
                );

                // If the panel was turned back on while fading out, the hide is skipped so the
                // newer show is not undone.
                if (_isPanelOn)
                    return;

                ForceUpdatePanel.IsVisible = isUpdatePromptVisible;
                ForceUpdatePanelBg.IsVisible = isUpdatePromptVisible;
                ForceUpdatePanelBgTopBar.IsVisible = isUpdatePromptVisible;
            }
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // A tap closes the menu through the view model.
            ViewModel.IsMenuVisible = false;
        }
    }
}
