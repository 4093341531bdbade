/*
 * Builds the page in code and binds its controls by property name to a MoreViewModel binding
 * context.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public class MorePageSegmentView : ContentView
    {
        private StackLayout stkLayout;

        public MorePageSegmentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The switch ignores input, so taps reach the row's toggle command instead.
        /// </summary>
        private void InitializeComponent()
        {
            var supplierLogo = new Image { HeightRequest = 60, Aspect = Aspect.AspectFit };
            supplierLogo.SetBinding(Image.SourceProperty, nameof(MoreViewModel.SupplierLogoUrl));

            var supplierName = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            supplierName.SetBinding(Label.TextProperty, nameof(MoreViewModel.SupplierName));

            var userName = new Label { HorizontalTextAlignment = TextAlignment.Center };
            userName.SetBinding(Label.TextProperty, nameof(MoreViewModel.UserName));

            var signOutButton = new Button { Text = "Sign Out" };
            signOutButton.SetBinding(Button.CommandProperty, nameof(MoreViewModel.SignOutCommand));

            var offlineModeLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10) };
            offlineModeLayout.SetBinding(IsVisibleProperty, nameof(MoreViewModel.IsOfflineModeButtonVisible));
            var offlineModeTap = new TapGestureRecognizer();
            offlineModeTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MoreViewModel.ToggleOfflineModeCommand));
            offlineModeLayout.GestureRecognizers.Add(offlineModeTap);

            var offlineModeLabel = new Label { Text = "Offline Mode", VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            var offlineModeSwitch = new Switch { InputTransparent = true };
            offlineModeSwitch.SetBinding(Switch.IsToggledProperty, nameof(MoreViewModel.IsOfflineMode));
            var offlineModeIndicator = new Label { Text = "Offline", VerticalTextAlignment = TextAlignment.Center };
            offlineModeIndicator.SetBinding(IsVisibleProperty, nameof(MoreViewModel.IsOfflineMode));
            offlineModeLayout.Children.Add(offlineModeLabel);
            offlineModeLayout.Children.Add(offlineModeIndicator);
            offlineModeLayout.Children.Add(offlineModeSwitch);

            var settingMenu = new CollectionView { SelectionMode = SelectionMode.Single };
            settingMenu.SetBinding(ItemsView.ItemsSourceProperty, nameof(MoreViewModel.SettingMenuItems));
            settingMenu.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(MoreViewModel.SelectSettingMenuItemCommand));
            settingMenu.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding(nameof(SelectableItemsView.SelectedItem), source: settingMenu));

            var appLogo = new Image { HeightRequest = 40, Aspect = Aspect.AspectFit };
            appLogo.SetBinding(IsVisibleProperty, nameof(MoreViewModel.IsB2B));
            appLogo.SetBinding(Image.SourceProperty, nameof(MoreViewModel.AppLogoPath));

            var appVersion = new Label { HorizontalTextAlignment = TextAlignment.Center };
            appVersion.SetBinding(Label.TextProperty, nameof(MoreViewModel.AppVersion));

            var releaseNotes = new Label { Text = "Release Notes", HorizontalTextAlignment = TextAlignment.Center, TextDecorations = TextDecorations.Underline };
            var releaseNotesTap = new TapGestureRecognizer();
            releaseNotesTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MoreViewModel.ViewReleaseNotesCommand));
            releaseNotes.GestureRecognizers.Add(releaseNotesTap);

            stkLayout = new StackLayout { Spacing = 10, Padding = new Thickness(10) };
            stkLayout.Children.Add(supplierLogo);
            stkLayout.Children.Add(supplierName);
            stkLayout.Children.Add(userName);
            stkLayout.Children.Add(signOutButton);
            stkLayout.Children.Add(offlineModeLayout);
            stkLayout.Children.Add(settingMenu);
            stkLayout.Children.Add(appLogo);
            stkLayout.Children.Add(appVersion);
            stkLayout.Children.Add(releaseNotes);

            Content = stkLayout;
        }
    }
}
