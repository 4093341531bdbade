/*
 * Mirrors a set of two-way bindable properties onto a CheckoutAddonEpodItemViewModel found in the
 * BindingContext, and toggles which child views of the ePOD QR code section are visible. Each
 * property's change callback forwards the new value through SetPropertyValue. The exception is
 * DateTimeOfScanningEpodQrCode, whose callback writes the date, reads the view model's current
 * flags and updates visibility. Visibility therefore changes only when that date property changes,
 * and uses whatever flags the view model holds at that moment. Flags set after the date have no
 * visible effect until the date changes again.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Model;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Utilities;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoCheckoutAddonsControl : ContentView
    {
        /// <summary>
        /// Starting layout: only the QR photo select button is shown. The signature button, QR
        /// frame, bottom spacing and gray border stay hidden. Nothing in this class shows the
        /// signature button later.
        /// </summary>
        public BoCheckoutAddonsControl()
        {
            InitializeComponent();
            this.QrPhotoSelectButton.IsVisible = true;
            this.SignatureSelectButton.IsVisible = false;
            this.epodQrCodeFrame.IsVisible = false;
            this.CheckoutEpodSpacing.IsVisible = false;
            this.CheckoutAddonBorderlineGray.IsVisible = false;
        }
        public bool HasScannedQrCodeProperty
        {
            get => (bool)GetValue(HasScannedQrCodeProperty_PROPERTY);
            set => SetValue(HasScannedQrCodeProperty_PROPERTY, value);
        }

        /// <summary>
        /// Bindable backing field for HasScannedQrCodeProperty. Changing it only forwards the value
        /// to the view model and does not touch visibility. The callback is keyed by the property
        /// name.
        /// </summary>
        public static readonly BindableProperty HasScannedQrCodeProperty_PROPERTY = BindableProperty.Create(
            nameof(HasScannedQrCodeProperty),
            typeof(bool),
            typeof(BoCheckoutAddonsControl),
            default(bool),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetPropertyValue(nameof(HasScannedQrCodeProperty), n)
            );


        public ImageSource QrCodeImageProperty
        {
            get => (ImageSource)GetValue(QrCodeImageProperty_PROPERTY);
            set => SetValue(QrCodeImageProperty_PROPERTY, value);
        }

        /// <summary>
        /// Same forward-only pattern for the QR image. A null image is forwarded as null.
        /// </summary>
        public static readonly BindableProperty QrCodeImageProperty_PROPERTY = BindableProperty.Create(
            nameof(QrCodeImageProperty),
            typeof(ImageSource),
            typeof(BoCheckoutAddonsControl),
            default(ImageSource),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetPropertyValue(nameof(QrCodeImageProperty), n)
            );


        public string UserFullNameProperty
        {
            get => (string)GetValue(UserFullNameProperty_PROPERTY);
            set => SetValue(UserFullNameProperty_PROPERTY, value);
        }

        public static readonly BindableProperty UserFullNameProperty_PROPERTY = BindableProperty.Create(
            nameof(UserFullNameProperty),
            typeof(string),
            typeof(BoCheckoutAddonsControl),
            default(string),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetPropertyValue(nameof(UserFullNameProperty), n)
            );

        public DateTime DateTimeOfScanningEpodQrCodeProperty
        {
            get => (DateTime)GetValue(DateTimeOfScanningEpodQrCodeProperty_PROPERTY);
            set => SetValue(DateTimeOfScanningEpodQrCodeProperty_PROPERTY, value);
        }

        /// <summary>
        /// Forward-only date property. It writes the same view-model field as
        /// DateTimeOfScanningEpodQrCode, but it does not refresh visibility.
        /// </summary>
        public static readonly BindableProperty DateTimeOfScanningEpodQrCodeProperty_PROPERTY = BindableProperty.Create(
            nameof(DateTimeOfScanningEpodQrCodeProperty),
            typeof(DateTime),
            typeof(BoCheckoutAddonsControl),
            default(DateTime),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetPropertyValue(nameof(DateTimeOfScanningEpodQrCodeProperty), n)
            );

        public DateTime DateTimeOfScanningEpodQrCode
        {
            get => (DateTime)GetValue(DateTimeOfScanningEpodQrCode_PROPERTY);
            set => SetValue(DateTimeOfScanningEpodQrCode_PROPERTY, value);
        }

        /// <summary>
        /// Xamarin.Forms runs propertyChanged only when the new value differs from the old one.
        /// Setting the same date again, or setting default(DateTime) on a fresh control, will not
        /// refresh the layout.
        /// </summary>
        public static readonly BindableProperty DateTimeOfScanningEpodQrCode_PROPERTY = BindableProperty.Create(
            nameof(DateTimeOfScanningEpodQrCode),
            typeof(DateTime),
            typeof(BoCheckoutAddonsControl),
            default(DateTime),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetDateTimeOfScanningEpodQrCode()
            );

        public bool ShouldAddBottomSpacingProperty
        {
            get => (bool)GetValue(ShouldAddBottomSpacingProperty_PROPERTY);
            set => SetValue(ShouldAddBottomSpacingProperty_PROPERTY, value);
        }

        public static readonly BindableProperty ShouldAddBottomSpacingProperty_PROPERTY = BindableProperty.Create(
            nameof(ShouldAddBottomSpacingProperty),
            typeof(bool),
            typeof(BoCheckoutAddonsControl),
            default(bool),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetPropertyValue(nameof(ShouldAddBottomSpacingProperty), n)
            );

        public bool ShouldAddTopSpacingProperty
        {
            get => (bool)GetValue(ShouldAddTopSpacingProperty_PROPERTY);
            set => SetValue(ShouldAddTopSpacingProperty_PROPERTY, value);
        }

        public static readonly BindableProperty ShouldAddTopSpacingProperty_PROPERTY = BindableProperty.Create(
            nameof(ShouldAddTopSpacingProperty),
            typeof(bool),
            typeof(BoCheckoutAddonsControl),
            default(bool),
            BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BoCheckoutAddonsControl)b).SetPropertyValue(nameof(ShouldAddTopSpacingProperty), n)
            );

        /// <summary>
        /// Copies one changed property onto the bound view model. The name argument selects the
        /// target field.
        /// </summary>
        private void SetPropertyValue(string name, object value)
        {
            var e = BindingContext as CheckoutAddonEpodItemViewModel;
            // If no matching view model is bound, the value stays on the control only. It is not
            // replayed when a view model is bound later.
            if (e == null)
                return;

            // Matching is by nameof strings. A new bindable property that routes here needs its
            // own case, or the change is silently dropped.
            switch (name)
            {
                case (nameof(HasScannedQrCodeProperty)):
                    // The casts are safe only because each name is paired with the value type
                    // declared in its BindableProperty.Create call.
                    e.HasScannedQrCode = (bool)value;
                    break;
                case (nameof(QrCodeImageProperty)):
                    e.QrCodeImage = (ImageSource)value;
                    break;
                case (nameof(DateTimeOfScanningEpodQrCodeProperty)):
                    e.DateTimeOfScanningEpodQrCode = (DateTime)value;
                    break;
                case (nameof(UserFullNameProperty)):
                    e.UserFullName = (string)value;
                    break;
                case (nameof(ShouldAddBottomSpacingProperty)):
                    e.ShouldAddBottomSpacing = (bool)value;
                    break;
                case (nameof(ShouldAddTopSpacingProperty)):
                    e.ShouldAddTopSpacing = (bool)value;
                    break;

            }
        }
        /// <summary>
        /// Runs only from the DateTimeOfScanningEpodQrCode change callback. It pushes the new date
        /// first, so the read-back below sees it, then derives the visibility of the four child
        /// views.
        /// </summary>
        private void SetDateTimeOfScanningEpodQrCode()
        {
            var e = BindingContext as CheckoutAddonEpodItemViewModel;
            if (e != null)
                e.DateTimeOfScanningEpodQrCode = DateTimeOfScanningEpodQrCode;

            bool ShouldAddTopSpacing;
            bool HasScannedQrCode;
            bool ShouldAddBottomSpacing;
            ImageSource QrCodeImage;
            string UserFullName;
            DateTime DateTimeOfScanningEpod;
            

            // With no view model bound, every value falls back to its default. HasScannedQrCode is
            // false, so the QR frame is hidden and the select button is shown, with no spacing or
            // border. This matches the constructor's starting state.
            ShouldAddTopSpacing = e?.ShouldAddTopSpacing ?? default(bool);
            HasScannedQrCode = e?.HasScannedQrCode ?? default(bool);
            ShouldAddBottomSpacing = e?.ShouldAddBottomSpacing ?? default(bool);
            QrCodeImage = e?.QrCodeImage ?? default(ImageSource);
            UserFullName = e?.UserFullName ?? default(string);
            DateTimeOfScanningEpod = e?.DateTimeOfScanningEpodQrCode ?? default(DateTime);
            if (e != null)
                e.DateTimeOfScanningEpodQrCode = DateTimeOfScanningEpod;

            // The frame and select button are mutually exclusive. After a scan (true), the frame
            // appears and the button hides. Before a scan, the reverse holds.
            this.epodQrCodeFrame.IsVisible = HasScannedQrCode;
            this.QrPhotoSelectButton.IsVisible = !HasScannedQrCode;
            // The bottom-spacing flag drives the CheckoutEpodSpacing view. The top-spacing flag
            // drives the gray border line rather than a separate spacer.
            this.CheckoutEpodSpacing.IsVisible = ShouldAddBottomSpacing;
            this.CheckoutAddonBorderlineGray.IsVisible = ShouldAddTopSpacing;
        }
    }

}
