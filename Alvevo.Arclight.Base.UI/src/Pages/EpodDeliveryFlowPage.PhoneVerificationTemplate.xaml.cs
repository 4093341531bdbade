/*
 * Builds, in code, the phone-verification step of the delivery flow: a required phone field with a
 * region picker, and a verification-code section that only appears once a code has been requested.
 * Every binding resolves against the page's BindingContext.DataContext, which the root layout
 * takes on and passes down to its children. IsVerificationCodeRequested drives the screen: while
 * it is false the region and phone inputs are editable and the code section is hidden, and once it
 * turns true the inputs lock and the code section shows. CanResendVerificationCode switches
 * between a countdown text and a tappable resend link. Styles and sizes come through
 * LookupResource, and texts come through Translate.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.SignaturePad;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        /// <summary>
        /// Returns the root StackLayout as object. Each resource value is cast straight to the
        /// expected type, so a resource of another type throws an InvalidCastException while the
        /// layout is built.
        /// </summary>
        private object LoadPhoneVerificationTemplate()
        {
            // Fetched once and reused by every binding that needs the negated
            // IsVerificationCodeRequested flag.
            var inverseBoolConverter = (IValueConverter)LookupResource("InverseBoolConverter");

            var root = new StackLayout
            {
                Spacing = 24d
            };
            // The source is the page itself, so the template tracks the DataContext of the page's
            // current BindingContext and re-evaluates whenever the page's BindingContext changes.
            root.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            var phoneSection = new StackLayout
            {
                Margin = new Thickness(0d),
                Spacing = 4d
            };

            var phoneNumberLabel = new Label
            {
                Style = (Style)LookupResource("LabelMain"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Translate("YourPhoneNumber") },
                        new Span { Text = " *", TextColor = Color.Red }
                    }
                }
            };
            phoneSection.Children.Add(phoneNumberLabel);

            var phoneBorder = new SfBorder
            {
                HeightRequest = (double)LookupResource("TextInputHeightDefault"),
                Style = (Style)LookupResource("SFBorderInputField"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var phoneRow = new StackLayout
            {
                Padding = new Thickness(10d, 0d, 0d, 0d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };

            var regionComboBox = new SfComboBox
            {
                FontFamily = (string)LookupResource("Montserrat-Medium"),
                HeightRequest = (double)LookupResource("TextInputHeightDefault"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsEditableMode = false,
                ShowBorder = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 80d
            };
            regionComboBox.SetBinding(SfComboBox.DataSourceProperty, new Binding("Regions"));
            // The negated flag keeps the region picker enabled only until a code has been
            // requested, so the region cannot change under a pending code.
            regionComboBox.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsVerificationCodeRequested", converter: inverseBoolConverter));
            regionComboBox.SetBinding(SfComboBox.SelectedItemProperty, new Binding("SelectedRegion"));

            var selectedRegionLabel = new Label
            {
                FontFamily = (string)LookupResource("Montserrat-Medium"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            selectedRegionLabel.SetBinding(Label.TextProperty, new Binding("SelectedRegion"));
            // The combo box shows this label instead of its own text, so the closed picker
            // displays the SelectedRegion value.
            regionComboBox.CustomView = selectedRegionLabel;
            phoneRow.Children.Add(regionComboBox);

            var separator = new BoxView
            {
                Style = (Style)LookupResource("VerticalSeparator")
            };
            phoneRow.Children.Add(separator);

            var phoneInputLayout = new SfTextInputLayout
            {
                Margin = new Thickness(10d, -10d, 0d, 0d),
                FocusedColor = Color.Transparent,
                FocusedStrokeWidth = 0d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                UnfocusedStrokeWidth = 0d,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 240d
            };
            // Locks the phone input once a code has been requested. This works together with the
            // trigger below, which disables the Entry itself.
            phoneInputLayout.SetBinding(SfTextInputLayout.IsEnabledProperty, new Binding("IsVerificationCodeRequested", converter: inverseBoolConverter));

            var phoneEntry = new Entry
            {
                FontSize = 16d,
                Keyboard = Keyboard.Telephone
            };
            phoneEntry.SetBinding(Entry.TextProperty, new Binding("YourPhoneNumber", BindingMode.TwoWay));

            // The negated flag equals false exactly when IsVerificationCodeRequested is true, so
            // the setter disables the phone entry after a code request. When the flag returns to
            // false, the trigger reverts IsEnabled.
            var phoneEntryTrigger = new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("IsVerificationCodeRequested", converter: inverseBoolConverter),
                Value = "False"
            };
            phoneEntryTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            phoneEntry.Triggers.Add(phoneEntryTrigger);

            phoneInputLayout.InputView = phoneEntry;
            phoneRow.Children.Add(phoneInputLayout);
            phoneBorder.Content = phoneRow;
            phoneSection.Children.Add(phoneBorder);
            root.Children.Add(phoneSection);

            var verificationSection = new StackLayout
            {
                Margin = new Thickness(0d, 0d, 0d, 10d),
                Spacing = 4d
            };
            // The whole code section, including the resend texts, stays hidden until a code has
            // been requested.
            verificationSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerificationCodeRequested"));

            var verificationCodeLabel = new Label
            {
                Style = (Style)LookupResource("LabelMain"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Translate("VerificationCode") },
                        new Span { Text = " *", TextColor = Color.Red }
                    }
                }
            };
            verificationSection.Children.Add(verificationCodeLabel);

            // CharMaxLength only sets the counter limit on the layout. The Entry has no MaxLength
            // of its own.
            var verificationInputLayout = new SfTextInputLayout
            {
                CharMaxLength = 4,
                EnablePasswordVisibilityToggle = true,
                Hint = Translate("VerificationCode")
            };

            var verificationEntry = new Entry
            {
                FontSize = (double)LookupResource("FontSizeMedium"),
                IsPassword = true,
                Keyboard = Keyboard.Numeric
            };
            // With a two-way binding, each digit typed is pushed into VerificationCode as the user
            // types.
            verificationEntry.SetBinding(Entry.TextProperty, new Binding("VerificationCode", BindingMode.TwoWay));
            verificationInputLayout.InputView = verificationEntry;
            verificationSection.Children.Add(verificationInputLayout);

            var resendCountdownLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)LookupResource("LabelSecondary"),
                TextType = TextType.Html
            };
            // This label shows only while resending is blocked, and ResendText is rendered as
            // HTML. Its visibility is the inverse of resendLabel, so exactly one of the two is
            // visible.
            resendCountdownLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanResendVerificationCode", converter: inverseBoolConverter));
            resendCountdownLabel.SetBinding(Label.TextProperty, new Binding("ResendText"));
            verificationSection.Children.Add(resendCountdownLabel);

            var resendSpan = new Span
            {
                Text = Translate("Resend"),
                TextColor = (Color)LookupResource("PrimaryColor"),
                Style = (Style)LookupResource("LabelSecondaryBold")
            };
            var resendTap = new TapGestureRecognizer();
            // Only the "Resend" span is tappable, so a tap on the lead-in text does nothing. The
            // command resolves from the inherited DataContext.
            resendTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SendVerificationCodeCommand"));
            resendSpan.GestureRecognizers.Add(resendTap);

            var resendLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)LookupResource("LabelSecondary"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Translate("DidntReceiveOtp") },
                        resendSpan
                    }
                }
            };
            // Shown once CanResendVerificationCode turns true, replacing the countdown label.
            resendLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanResendVerificationCode"));
            verificationSection.Children.Add(resendLabel);

            root.Children.Add(verificationSection);
            return root;
        }

        /// <summary>
        /// Looks in the page's own dictionary first, then falls back to the application's. A key
        /// missing from both makes the application indexer throw, and a null Application.Current
        /// throws as well.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Runs the XAML translation extension by hand, passing a null service provider, so
            // ProvideValue has to work without one. The result is cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
