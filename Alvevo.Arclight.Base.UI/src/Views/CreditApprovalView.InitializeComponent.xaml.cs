/*
 * Builds a credit summary card in code: a two-by-two grid of labels bound to view-model
 * properties, hidden while IsCreditLimitCollapsing is true, plus a tappable show-more/show-less
 * toggle.
 */
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class CreditApprovalView : ContentView
    {
        private void InitializeComponent()
        {
            var inverseBoolConverter = (IValueConverter)GetStaticResource("InverseBoolConverter");

            var creditLimitCaption = new Label
            {
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = Translate("CreditLimit")
            };
            creditLimitCaption.SetDynamicResource(Label.FontSizeProperty, "FontSizeMicro");

            var creditLimitText = new Label
            {
                AutomationId = "textCreditLimit",
                Style = (Style)GetStaticResource("LabelMain")
            };
            creditLimitText.SetBinding(Label.TextProperty, new Binding("CreditLimitText", BindingMode.OneWay));

            var creditLimitLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { creditLimitCaption, creditLimitText }
            };
            Grid.SetColumn(creditLimitLayout, 0);
            Grid.SetRow(creditLimitLayout, 0);

            var creditTermsCaption = new Label
            {
                FontSize = 10,
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = Translate("CreditTerms")
            };

            var creditTermText = new Label
            {
                AutomationId = "textCreditTerm",
                Style = (Style)GetStaticResource("LabelMain")
            };
            creditTermText.SetBinding(Label.TextProperty, new Binding("CreditTermText", BindingMode.OneWay));

            var creditTermsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { creditTermsCaption, creditTermText }
            };
            Grid.SetColumn(creditTermsLayout, 1);
            Grid.SetRow(creditTermsLayout, 0);

            var averagePaymentCaption = new Label
            {
                FontSize = 10,
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = Translate("AveragePaymentDate")
            };

            var rotateIcon = new Label
            {
                Style = (Style)GetStaticResource("LabelSecondaryBold"),
                FontFamily = (string)GetStaticResource("FontArclight"),
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center,
                Text = "\uE856"
            };
            rotateIcon.SetDynamicResource(Label.TextColorProperty, "ArcLightBlue");

            var loadingText = new Label
            {
                Style = (Style)GetStaticResource("LabelMain"),
                VerticalOptions = LayoutOptions.Center
            };
            loadingText.SetDynamicResource(Label.TextColorProperty, "ArcLightBlue");

            var loadingLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { rotateIcon, loadingText }
            };
            loadingLayout.SetBinding(IsVisibleProperty, new Binding("IsCreditApprovalLoading", BindingMode.OneWay));

            var timelinessText = new Label
            {
                AutomationId = "textAveragePaymentTimeliness",
                Style = (Style)GetStaticResource("LabelMain")
            };
            timelinessText.SetBinding(Label.TextProperty, new Binding("AveragePaymentTimelinessText", BindingMode.OneWay));
            timelinessText.SetDynamicResource(Label.TextColorProperty, "SuccessColor");
            timelinessText.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsAveragePaymentTimelinessLate", BindingMode.OneWay),
                Value = "True",
                Setters = { new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("DangerColor") } }
            });

            var viewInvoicesLabel = new Label
            {
                AutomationId = "btnViewCreditApprovalInvoices",
                Style = (Style)GetStaticResource("LabelMain"),
                VerticalOptions = LayoutOptions.End,
                Text = Translate("ViewMore")
            };
            viewInvoicesLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeMicro");
            viewInvoicesLabel.SetDynamicResource(Label.TextColorProperty, "ArcLightBlue");
            var viewInvoicesTap = new TapGestureRecognizer();
            viewInvoicesTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowCreditApprovalCommand", BindingMode.OneTime));
            viewInvoicesLabel.GestureRecognizers.Add(viewInvoicesTap);

            var timelinessLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { timelinessText, viewInvoicesLabel }
            };
            timelinessLayout.SetBinding(IsVisibleProperty, new Binding("IsCreditApprovalLoading", BindingMode.OneWay, inverseBoolConverter));

            var averagePaymentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { averagePaymentCaption, loadingLayout, timelinessLayout }
            };
            Grid.SetColumn(averagePaymentLayout, 0);
            Grid.SetRow(averagePaymentLayout, 1);

            var exceededCaption = new Label
            {
                FontSize = 10,
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = Translate("ExceededCreditLimit")
            };

            var exceededText = new Label
            {
                Style = (Style)GetStaticResource("LabelMain")
            };
            exceededText.SetDynamicResource(Label.TextColorProperty, "DangerColor");
            exceededText.SetBinding(Label.TextProperty, new Binding("ExceededCreditLimit", BindingMode.OneWay));
            exceededText.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsExceededCreditLimitExceeded", BindingMode.OneWay),
                Value = "False",
                Setters = { new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("SuccessColor") } }
            });

            var exceededLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { exceededCaption, exceededText }
            };
            Grid.SetColumn(exceededLayout, 1);
            Grid.SetRow(exceededLayout, 1);

            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 0,
                RowSpacing = 8
            };
            grid.Children.Add(creditLimitLayout);
            grid.Children.Add(creditTermsLayout);
            grid.Children.Add(averagePaymentLayout);
            grid.Children.Add(exceededLayout);

            var border = new SfBorder
            {
                Margin = new Thickness(16, 8),
                Padding = new Thickness(12),
                Style = (Style)GetStaticResource("SFBorderRoundedCorner"),
                Content = grid
            };
            border.SetBinding(IsVisibleProperty, new Binding("IsCreditLimitCollapsing", BindingMode.OneWay, inverseBoolConverter));

            var showLessLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)GetStaticResource("LabelSecondaryBold"),
                Text = Translate("ShowLess"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            showLessLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsCreditLimitCollapsing", BindingMode.OneWay),
                Value = "True",
                Setters = { new Setter { Property = Label.TextProperty, Value = Translate("ShowMore") } }
            });

            var arrowLabel = new Label
            {
                FontFamily = (string)GetStaticResource("FontArclight"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Rotation = -90,
                Style = (Style)GetStaticResource("LabelSecondaryBold"),
                Text = "\uE891",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            arrowLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsCreditLimitCollapsing", BindingMode.OneWay),
                Value = "True",
                Setters = { new Setter { Property = RotationProperty, Value = 90d } }
            });

            var toggleLayout = new StackLayout
            {
                IsVisible = true,
                Margin = new Thickness(0, 0, 0, 8),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { showLessLabel, arrowLabel }
            };
            Grid.SetRow(toggleLayout, 1);
            var toggleTap = new TapGestureRecognizer();
            toggleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleLocationVisibilityCommand", BindingMode.OneTime));
            toggleLayout.GestureRecognizers.Add(toggleTap);

            var rootLayout = new StackLayout
            {
                Spacing = 0,
                Background = (Brush)GetStaticResource("BoGradientBrush"),
                Children = { border, toggleLayout }
            };

            This = this;
            RotateIcon = rotateIcon;
            LoadingText = loadingText;

            Content = rootLayout;
        }

        private static object GetStaticResource(string key)
        {
            // Reads only the application-wide dictionary, so every key used above must be defined
            // there before the view is built.
            return Application.Current.Resources[key];
        }

        private static string Translate(string text)
        {
            return (string)new TranslateExtension { Text = text }.ProvideValue(null);
        }
    }
}
