/*
 * Builds the new-payment page's view tree in code: a top bar, a scrolling form whose amount,
 * cheque, date and proof-of-payment sections are bound to view-model properties, and cancel and
 * confirm buttons. Styles and sizes come from Resource, and visible text comes from Translate.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewPaymentPage : BaseContentPage<NewPaymentViewModel>
    {
        public NewPaymentPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SetBinding(TitleProperty, new Binding("Title"));
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Top bar
            var topBar = new Grid
            {
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            topBar.Children.Add(new Label
            {
                Style = Resource<Style>("HeaderTitleLeft"),
                Text = Translate("NewPayment")
            });
            SetValue(TopBarContentProperty, topBar);

            var uppercaseConverter = Resource<IValueConverter>("UppercaseConverter");

            // Main layout
            var mainGrid = new Grid
            {
                Style = Resource<Style>("BaseGrid"),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var scrollView = new ScrollView { Padding = Resource<Thickness>("SpacingSize") };
            Grid.SetRow(scrollView, 1);

            var formLayout = new StackLayout();

            // Payment amount
            var amountLayout = new StackLayout { Padding = new Thickness(0, 0, 0, 16), Spacing = 0 };
            amountLayout.Children.Add(new Label
            {
                Style = Resource<Style>("LabelMain"),
                Text = Translate("PaymentAmount")
            });
            var amountEntry = new NumericEntry
            {
                AutomationId = "entryPaymentAmount",
                FontFamily = Resource<string>("Montserrat-Medium"),
                FontSize = 16
            };
            amountEntry.SetBinding(IsEnabledProperty, new Binding("CanModifyAmount"));
            amountEntry.SetBinding(NumericEntry.ValueProperty, new Binding("Amount"));
            amountLayout.Children.Add(new SfTextInputLayout { InputView = amountEntry });
            formLayout.Children.Add(amountLayout);

            // Cheque number
            var chequeLayout = new StackLayout { Padding = new Thickness(0, 0, 0, 16), Spacing = 0 };
            chequeLayout.SetBinding(IsVisibleProperty, new Binding("IsChequeNumberRequired"));
            var chequeLabel = new Label { Style = Resource<Style>("LabelMain") };
            chequeLabel.SetBinding(Label.TextProperty, new Binding("ChequeNumberLabel"));
            chequeLayout.Children.Add(chequeLabel);
            var chequeEntry = new Entry
            {
                AutomationId = "entryChequeNumber",
                FontSize = 16
            };
            chequeEntry.SetBinding(Entry.TextProperty, new Binding("ChequeNumber"));
            chequeLayout.Children.Add(new SfTextInputLayout { InputView = chequeEntry });
            formLayout.Children.Add(chequeLayout);

            // Payment date
            var dateLayout = new StackLayout { Padding = new Thickness(0, 0, 0, 16), Spacing = 0 };
            dateLayout.SetBinding(IsVisibleProperty, new Binding("IsPaymentDateRequired"));
            var dateLabel = new Label { Style = Resource<Style>("LabelMain") };
            dateLabel.SetBinding(Label.TextProperty, new Binding("PaymentDateLabel"));
            dateLayout.Children.Add(dateLabel);
            var datePicker = new DatePicker
            {
                FontFamily = Resource<string>("Montserrat-Medium"),
                FontSize = 16,
                Format = "dd/MM/yyyy",
                HeightRequest = Resource<double>("TextInputHeightDefault")
            };
            datePicker.SetBinding(DatePicker.DateProperty, new Binding("PaymentDate"));
            dateLayout.Children.Add(new SfTextInputLayout
            {
                AutomationId = "btnDate",
                InputView = datePicker
            });
            formLayout.Children.Add(dateLayout);

            // Proof of payment
            var proofLayout = new StackLayout { Padding = new Thickness(0, 0, 0, 16), Spacing = 0 };
            proofLayout.SetBinding(IsVisibleProperty, new Binding("IsProofOfPaymentRequired"));
            var proofLabel = new Label
            {
                Style = Resource<Style>("LabelMain"),
                AutomationId = "imgProofOfPayment"
            };
            proofLabel.SetBinding(Label.TextProperty, new Binding("ProofOfPaymentText"));
            proofLayout.Children.Add(proofLabel);

            var proofBorder = new SfBorder
            {
                Padding = new Thickness(6),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = Resource<Style>("SFBorderDotted"),
                VerticalOptions = LayoutOptions.Center
            };
            proofBorder.SetDynamicResource(SfBorder.BorderColorProperty, "InputFieldBorderColor");

            var proofGrid = new Grid
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var attachedImage = new Image
            {
                Aspect = Aspect.AspectFit,
                AutomationId = "imgAttachedImage"
            };
            Grid.SetRow(attachedImage, 0);
            Grid.SetRowSpan(attachedImage, 2);
            Grid.SetColumn(attachedImage, 0);
            var attachedImageSource = new FileImageSource();
            attachedImageSource.SetBinding(FileImageSource.FileProperty, new Binding("ProofOfPaymentImageFile.Path"));
            attachedImage.Source = attachedImageSource;
            proofGrid.Children.Add(attachedImage);

            var retakePhotoButton = new SfButton
            {
                Margin = new Thickness(10, 5, 10, 0),
                AutomationId = "btnRetakePhoto",
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(retakePhotoButton, 0);
            Grid.SetColumn(retakePhotoButton, 1);
            retakePhotoButton.SetValue(SfButton.PaddingProperty, new Thickness(10));
            retakePhotoButton.SetBinding(SfButton.CommandProperty, new Binding("TakePhotoCommand"));
            retakePhotoButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(5));
            retakePhotoButton.SetValue(SfBorder.HasShadowProperty, false);
            var retakePhotoContent = new StackLayout { Spacing = 0 };
            retakePhotoContent.Children.Add(new Label
            {
                FontSize = 40,
                Style = Resource<Style>("IconFontArclight"),
                Text = "\uE87F"
            });
            retakePhotoContent.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Resource<Style>("LabelMainBold"),
                Text = Translate("RetakePhoto", uppercaseConverter)
            });
            retakePhotoButton.Content = retakePhotoContent;
            proofGrid.Children.Add(retakePhotoButton);

            var galleryButton = new SfButton
            {
                Margin = new Thickness(10, 0, 10, 10),
                AutomationId = "btnGallery",
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(galleryButton, 1);
            Grid.SetColumn(galleryButton, 1);
            galleryButton.SetValue(SfButton.PaddingProperty, new Thickness(10));
            galleryButton.SetBinding(SfButton.CommandProperty, new Binding("PickPhotoCommand"));
            galleryButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(5));
            galleryButton.SetValue(SfBorder.HasShadowProperty, false);
            var galleryContent = new StackLayout { Spacing = 0 };
            galleryContent.Children.Add(new Label
            {
                FontSize = 40,
                Style = Resource<Style>("IconFontArclight"),
                Text = "\uE880"
            });
            galleryContent.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Resource<Style>("LabelMainBold"),
                Text = Translate("Gallery", uppercaseConverter)
            });
            galleryButton.Content = galleryContent;
            proofGrid.Children.Add(galleryButton);

            proofBorder.Content = proofGrid;
            proofLayout.Children.Add(proofBorder);
            formLayout.Children.Add(proofLayout);

            scrollView.Content = formLayout;
            mainGrid.Children.Add(scrollView);

            // Bottom buttons
            var buttonGrid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(buttonGrid, 2);

            var cancelButton = new SfButton { Margin = new Thickness(16, 8, 8, 16) };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetBinding(SfButton.CommandProperty, new Binding("GoBackCommand"));
            cancelButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30));
            cancelButton.Style = Resource<Style>("InvertButton");
            cancelButton.Text = Translate("Cancel", uppercaseConverter);
            buttonGrid.Children.Add(cancelButton);

            var confirmButton = new SfButton
            {
                Margin = new Thickness(16, 8, 8, 16),
                AutomationId = "btnNext"
            };
            Grid.SetColumn(confirmButton, 1);
            confirmButton.SetBinding(SfButton.CommandProperty, new Binding("ConfirmCommand"));
            confirmButton.FontFamily = Resource<string>("Montserrat-SemiBold");
            confirmButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30));
            confirmButton.FontSize = 14;
            confirmButton.SetDynamicResource(HeightRequestProperty, "TextInputHeightDefault");
            confirmButton.Style = Resource<Style>("MainButtonRounded");
            confirmButton.SetBinding(SfButton.TextProperty, new Binding("ConfirmButtonText", converter: uppercaseConverter));
            var cannotConfirmTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("CanConfirm"),
                Value = "False"
            };
            cannotConfirmTrigger.Setters.Add(new Setter
            {
                Property = StyleProperty,
                Value = Resource<Style>("MainButtonDisabled")
            });
            confirmButton.Triggers.Add(cannotConfirmTrigger);
            buttonGrid.Children.Add(confirmButton);

            mainGrid.Children.Add(buttonGrid);

            Content = mainGrid;
        }

        private T Resource<T>(string key)
        {
            // Page-level resources are checked first. Otherwise the key is read from the
            // application dictionary with no existence check, and the stored value must cast to T.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key, IValueConverter converter = null)
        {
            var extension = new TranslateExtension { Text = key, Converter = converter };
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }
    }
}
