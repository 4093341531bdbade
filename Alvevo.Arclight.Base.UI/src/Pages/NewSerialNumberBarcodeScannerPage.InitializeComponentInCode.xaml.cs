/*
 * Builds the serial-number scanner page in code. The top row is a full-height barcode scanner,
 * with flash and back buttons laid over it. The bottom row holds manual entry, a header with item
 * counts, the scanned items list, and cancel and confirm buttons. Apart from the flash toggle,
 * actions and values come from view model bindings.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSerialNumberBarcodeScannerPage : BaseContentPage<Core.ViewModels.NewSerialNumberBarcodeScannerViewModel>
    {

        public NewSerialNumberBarcodeScannerPage()
        {
            InitializeComponent();
        }

        async void ScannerOverlay_FlashButtonClickedAsync(object sender, EventArgs e)
        {
            // Without flashlight permission, opens the app settings and leaves the torch
            // unchanged.
            if (await Permissions.RequestAsync<Permissions.Flashlight>() != PermissionStatus.Granted)
            {
                await Launcher.OpenAsync("app-settings:");
                return;
            }

            // Switches the device flashlight and sets the scanner's torch flag to match.
            if (scannerView.IsTorchOn == true)
            {
                Flashlight.TurnOffAsync();
                scannerView.IsTorchOn = false;
            }
            else if (scannerView.IsTorchOn == false)
            {
                Flashlight.TurnOnAsync();
                scannerView.IsTorchOn = true;
            }
        }

        void InitializeComponent()
        {
            This = this;

            SetBinding(TitleProperty, "Title");
            SetValue(HideBackButtonProperty, false);
            SetBinding(IsPopupVisibleProperty, "IsPopupVisible");
            SetValue(IsTopBarVisibleProperty, false);
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var scannerGrid = new Grid { RowSpacing = 0 };

            scannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Visual = VisualMarker.Material
            };
            scannerView.SetBinding(ZXingScannerView.OptionsProperty, "AdjustableScanningOptions");
            scannerView.SetBinding(ZXingScannerView.ScanResultCommandProperty, "OnBarcodeScannedCommand");
            scannerGrid.Children.Add(scannerView);

            scannerOverlay = new ZXingDefaultOverlay { ShowFlashButton = false };
            scannerOverlay.SetBinding(VisualElement.IsVisibleProperty, "InitialParameter.IsShowingScannerOverlay");
            scannerGrid.Children.Add(scannerOverlay);

            flashButton = new SfButton
            {
                AutomationId = "btnFlash",
                Margin = new Thickness(0, 0, 0, 30),
                BorderColor = Color.White,
                BorderWidth = 1,
                CornerRadius = new Thickness(80),
                FontFamily = GetResource<string>("FontArclight"),
                FontSize = 18,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("ButtonSBUtility"),
                Text = "\uE86D",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 40
            };
            flashButton.Clicked += ScannerOverlay_FlashButtonClickedAsync;
            scannerGrid.Children.Add(flashButton);

            var backButton = new SfButton
            {
                AutomationId = "btnBack",
                FontFamily = GetResource<string>("FontArclight"),
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Start,
                Style = GetResource<Style>("HeaderButtonLeft"),
                Text = "\uE85B",
                VerticalOptions = LayoutOptions.Start
            };
            backButton.SetBinding(SfButton.CommandProperty, "CancelCommand");
            scannerGrid.Children.Add(backButton);

            rootGrid.Children.Add(scannerGrid);

            var manualControlsLayout = new StackLayout
            {
                Spacing = 0,
                Style = GetResource<Style>("BaseStackLayout")
            };
            Grid.SetRow(manualControlsLayout, 1);
            manualControlsLayout.SetBinding(VisualElement.IsVisibleProperty, "InitialParameter.IsShowingManuallyAddingControls");

            var entryGrid = new Grid
            {
                Padding = new Thickness(16),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var serialNumberEntry = new Entry
            {
                AutomationId = "entrySerialNumber",
                Placeholder = "Serial Number"
            };
            serialNumberEntry.SetBinding(Entry.TextProperty, "ScannedBarcode");

            var serialNumberInputLayout = new SfTextInputLayout
            {
                AutomationId = "entrySerialNumberContainer",
                Margin = new Thickness(0, -4, 0, 0),
                InputView = serialNumberEntry
            };
            entryGrid.Children.Add(serialNumberInputLayout);

            var addButton = new SfButton
            {
                AutomationId = "btnAdd",
                BackgroundColor = GetResource<Color>("BackgroundSuccessColor"),
                BorderColor = GetResource<Color>("BackgroundSuccessColor"),
                BorderWidth = 1,
                CornerRadius = new Thickness(50),
                FontFamily = GetResource<string>("FontArclight"),
                FontSize = 16,
                HasShadow = false,
                HeightRequest = GetResource<double>("TextInputHeightDefault"),
                HorizontalOptions = LayoutOptions.End,
                Text = "\uE84B",
                TextColor = GetResource<Color>("DarkSuccessColor"),
                WidthRequest = GetResource<double>("TextInputHeightDefault")
            };
            Grid.SetColumn(addButton, 1);
            addButton.SetBinding(SfButton.CommandProperty, "AddToScannedBarcodesCommand");
            entryGrid.Children.Add(addButton);

            manualControlsLayout.Children.Add(entryGrid);

            var scannedBarcodesLayout = new StackLayout();

            var headerLayout = new StackLayout
            {
                Margin = new Thickness(16, 0, 16, 4),
                Orientation = StackOrientation.Horizontal
            };
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, "HasScannedBarcodeItems");

            var serialNumberLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = GetResource<Style>("LabelMainBold"),
                Text = Translate("SerialNumber")
            };
            headerLayout.Children.Add(serialNumberLabel);

            var guidedModeCountLabel = new Label
            {
                AutomationId = "textItemCount",
                HorizontalOptions = LayoutOptions.End,
                Style = GetResource<Style>("LabelMainBold"),
                TextColor = GetResource<Color>("DangerColor")
            };
            guidedModeCountLabel.SetBinding(VisualElement.IsVisibleProperty, "IsGuidedModeProduct");
            var guidedModeCountSpan = new Span();
            guidedModeCountSpan.SetBinding(Span.TextProperty, "GuidedModeSerialNumberItemsCount");
            guidedModeCountLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    guidedModeCountSpan,
                    new Span { Text = "/" }
                }
            };
            headerLayout.Children.Add(guidedModeCountLabel);

            var totalCountLabel = new Label
            {
                AutomationId = "textItemCount",
                Margin = new Thickness(-4, 0, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                Style = GetResource<Style>("LabelMainBold")
            };
            var guidedModeTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsGuidedModeProduct"),
                Value = "True"
            };
            guidedModeTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = GetResource<Color>("DangerColor")
            });
            totalCountLabel.Triggers.Add(guidedModeTrigger);
            var totalCountSpan = new Span();
            totalCountSpan.SetBinding(Span.TextProperty, "TotalScannedBarcodesItemsCount");
            totalCountLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    totalCountSpan,
                    new Span { Text = " " },
                    new Span { Text = Translate("Items", GetResource<IValueConverter>("UppercaseConverter")) }
                }
            };
            headerLayout.Children.Add(totalCountLabel);

            scannedBarcodesLayout.Children.Add(headerLayout);

            var scannedBarcodesItemsLayout = new StackLayout { Spacing = 0 };
            scannedBarcodesItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ScannedBarcodesItems");
            BindableLayout.SetItemTemplate(scannedBarcodesItemsLayout, new DataTemplate(LoadScannedBarcodeItemTemplate));
            scannedBarcodesLayout.Children.Add(scannedBarcodesItemsLayout);

            manualControlsLayout.Children.Add(scannedBarcodesLayout);

            var separator = new BoxView { Style = GetResource<Style>("Separator") };
            manualControlsLayout.Children.Add(separator);

            var actionGrid = new Grid
            {
                Padding = new Thickness(16, 8),
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var cancelButton = new SfButton
            {
                AutomationId = "btnCancel",
                Margin = new Thickness(4),
                CornerRadius = new Thickness(30),
                HeightRequest = GetResource<double>("TextInputHeightDefault"),
                Style = GetResource<Style>("InvertButton"),
                Text = Translate("Cancel", GetResource<IValueConverter>("UppercaseConverter"))
            };
            Grid.SetColumn(cancelButton, 1);
            cancelButton.SetBinding(SfButton.CommandProperty, "CancelCommand");
            actionGrid.Children.Add(cancelButton);

            var confirmButton = new SfButton
            {
                AutomationId = "btnConfirm",
                Margin = new Thickness(4),
                CornerRadius = new Thickness(30),
                HeightRequest = GetResource<double>("TextInputHeightDefault"),
                Style = GetResource<Style>("MainButton"),
                Text = Translate("Confirm", GetResource<IValueConverter>("UppercaseConverter"))
            };
            Grid.SetColumn(confirmButton, 2);
            confirmButton.SetBinding(SfButton.CommandProperty, "ConfirmCommand");
            actionGrid.Children.Add(confirmButton);

            manualControlsLayout.Children.Add(actionGrid);

            rootGrid.Children.Add(manualControlsLayout);

            Content = rootGrid;
        }

        T GetResource<T>(string key)
        {
            // Page resources take precedence; otherwise the key is read from application
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }

        static string Translate(string key, IValueConverter converter = null)
        {
            var extension = new TranslateExtension { Text = key };
            if (converter != null)
                extension.Converter = converter;

            // Translation is resolved once into a plain string, not bound.
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }
    }
}
