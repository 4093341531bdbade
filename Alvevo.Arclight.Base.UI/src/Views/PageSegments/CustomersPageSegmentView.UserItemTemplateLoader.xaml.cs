/*
 * Builds in code the visual tree for one customer row: a three-column grid with a selection
 * highlight, a radio marker, the customer details and a credit-status-and-actions column, plus a
 * bottom separator. Nearly every binding path resolves against the row's own binding context, the
 * customer item. The info icon's command is the exception: it comes from the nearest ancestor
 * whose context is a CustomersViewModel. Static styles, converters and fonts are read once from
 * the application-wide resources through FindResource, while colours set with SetDynamicResource
 * keep tracking later resource changes.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomersPageSegmentView : BaseSimpleContentView
    {
        public CustomersPageSegmentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the row factory. LoadDataTemplate creates a fresh tree on every call, so rows
        /// never share view instances.
        /// </summary>
        private sealed class UserItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Columns are radio (Auto), details (Star, takes the leftover width) and actions
                // (Auto). Spacing is zero, so the children's own padding and margins set every
                // gap.
                var root = new Grid
                {
                    Padding = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                var selectTap = new TapGestureRecognizer();
                // The tap is bound on the item context, so SelectUserCommand must be a property of
                // the customer item, not of the page view model.
                selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectUserCommand"));
                root.GestureRecognizers.Add(selectTap);

                // Highlight shown behind a selected row
                var highlight = new SfBorder
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BorderWidth = 0
                };
                // Spans all three columns so the highlight fills the whole row behind the other
                // cells.
                Grid.SetColumnSpan(highlight, 3);
                // A dynamic resource, unlike the FindResource lookups, so the highlight colour
                // follows later changes to that resource key.
                highlight.SetDynamicResource(SfBorder.BackgroundColorProperty, "FrameHighlightBackgroundColor");
                highlight.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                // Added first, so later children sharing its cells are drawn over it and the
                // highlight stays in the background.
                root.Children.Add(highlight);

                // Selection radio
                var radioContainer = new StackLayout
                {
                    Padding = new Thickness(0, 0, 16, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                var radioLabel = new Label
                {
                    Padding = new Thickness(16, 0, 0, 0)
                };
                // The path goes through the item's Parent property, so the radio shows only while
                // that parent reports IsSelectionMode.
                radioLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Parent.IsSelectionMode"));
                radioLabel.Style = (Style)FindResource("RadioButton");
                // While IsSelected is true the trigger swaps in the RadioButtonSelected style and
                // the highlight border colour. When it turns false, the label returns to the
                // RadioButton style set above.
                var radioSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = true
                };
                radioSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.StyleProperty, Value = FindResource("RadioButtonSelected") });
                radioSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("FrameHighlightBorderColor") });
                radioLabel.Triggers.Add(radioSelectedTrigger);
                radioContainer.Children.Add(radioLabel);
                root.Children.Add(radioContainer);

                // Customer details
                var details = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    Padding = new Thickness(0, 8)
                };
                Grid.SetColumn(details, 1);

                var companyNameLabel = new Label
                {
                    AutomationId = "textCompanyName",
                    FontSize = 14
                };
                Grid.SetRow(companyNameLabel, 0);
                companyNameLabel.Style = (Style)FindResource("LabelMain");
                companyNameLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
                details.Children.Add(companyNameLabel);

                // The code label and the phone label share row 1 and depend on opposite readings
                // of IsConsumer. The code label runs it through InverseBoolConverter, while the
                // phone label binds it directly.
                var codeLabel = new Label();
                Grid.SetRow(codeLabel, 1);
                codeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConsumer", converter: (IValueConverter)FindResource("InverseBoolConverter")));
                codeLabel.Style = (Style)FindResource("LabelSecondary");
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                details.Children.Add(codeLabel);

                var phoneLabel = new Label();
                Grid.SetRow(phoneLabel, 1);
                phoneLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConsumer"));
                phoneLabel.Style = (Style)FindResource("LabelSecondary");
                phoneLabel.SetBinding(Label.TextProperty, new Binding("Phone"));
                details.Children.Add(phoneLabel);

                // A wrapping FlexLayout lets the full name, separator and roles flow onto a new
                // line when the details column is narrow.
                var nameAndRoles = new FlexLayout
                {
                    AlignItems = FlexAlignItems.Start,
                    JustifyContent = FlexJustify.Start,
                    Wrap = FlexWrap.Wrap
                };
                Grid.SetRow(nameAndRoles, 2);

                var fullNameLabel = new Label();
                fullNameLabel.Style = (Style)FindResource("LabelSecondary");
                fullNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
                nameAndRoles.Children.Add(fullNameLabel);

                var separatorLabel = new Label();
                separatorLabel.Style = (Style)FindResource("LabelSecondary");
                separatorLabel.Text = " | ";
                // Hides the " | " separator when FullName equals an empty string, so the line
                // doesn't start with a bare separator.
                var emptyNameTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("FullName"),
                    Value = string.Empty
                };
                emptyNameTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                separatorLabel.Triggers.Add(emptyNameTrigger);
                nameAndRoles.Children.Add(separatorLabel);

                var roleLabel = new Label
                {
                    AutomationId = "textCustomerRole"
                };
                roleLabel.Style = (Style)FindResource("LabelSecondary");
                var rolesSpan = new Span();
                rolesSpan.SetBinding(Span.TextProperty, new Binding("RolesString"));
                var priceTagsSpan = new Span();
                priceTagsSpan.SetBinding(Span.TextProperty, new Binding("PriceTagsString"));
                // Roles and price tags are bound as separate spans joined by a literal space span,
                // so each updates on its own inside one label.
                var roleText = new FormattedString();
                roleText.Spans.Add(rolesSpan);
                roleText.Spans.Add(new Span { Text = " " });
                roleText.Spans.Add(priceTagsSpan);
                roleLabel.FormattedText = roleText;
                nameAndRoles.Children.Add(roleLabel);
                details.Children.Add(nameAndRoles);

                var remarkRow = new FlexLayout
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    AlignItems = FlexAlignItems.Start,
                    JustifyContent = FlexJustify.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Wrap = FlexWrap.Wrap
                };
                Grid.SetRow(remarkRow, 3);
                // The whole remark row, tag and text together, collapses when HasRemark is false.
                // The Remark text binding stays in place either way.
                remarkRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasRemark"));

                var remarkTag = new SfBorder
                {
                    Margin = new Thickness(0, 0, 6, 0),
                    BackgroundColor = Color.White,
                    BorderColor = (Color)FindResource("ThinGray"),
                    BorderWidth = 1,
                    CornerRadius = new Thickness(2),
                    VerticalOptions = LayoutOptions.Center
                };
                var remarkTagLabel = new Label
                {
                    Padding = new Thickness(2, 0),
                    FontSize = 10,
                    Opacity = 0.4
                };
                remarkTagLabel.Style = (Style)FindResource("LabelSecondary");
                remarkTagLabel.Text = "Remark";
                remarkTagLabel.TextColor = Color.Black;
                remarkTag.Content = remarkTagLabel;
                remarkRow.Children.Add(remarkTag);

                // The negative top padding lifts the remark text by one unit to line it up with
                // the bordered tag beside it.
                var remarkLabel = new Label
                {
                    Padding = new Thickness(0, -1, 0, 0)
                };
                remarkLabel.Style = (Style)FindResource("LabelSecondary");
                remarkLabel.SetBinding(Label.TextProperty, new Binding("Remark"));
                remarkRow.Children.Add(remarkLabel);
                details.Children.Add(remarkRow);
                root.Children.Add(details);

                // Credit status and actions
                var actions = new StackLayout
                {
                    Padding = new Thickness(0, 8),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                Grid.SetColumn(actions, 2);

                var creditStatus = new StackLayout
                {
                    Padding = new Thickness(0, 0, 8, 0),
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };

                var creditDot = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeSolid"),
                    FontSize = 6,
                    Text = "\uF111",
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The converter gets the pipe-joined string "PrimaryTextColor|CreditStatus" as its
                // parameter, unchanged, and turns CreditStatus into the dot's colour.
                creditDot.SetBinding(Label.TextColorProperty, new Binding("CreditStatus",
                    converter: (IValueConverter)FindResource("CustomerColorConverter"),
                    converterParameter: "PrimaryTextColor|CreditStatus"));
                creditStatus.Children.Add(creditDot);

                var creditStatusLabel = new Label
                {
                    AutomationId = "textCreditStatus",
                    FontSize = 10
                };
                creditStatusLabel.Style = (Style)FindResource("LabelSecondary");
                creditStatusLabel.SetBinding(Label.TextProperty, new Binding("CreditStatus", converter: (IValueConverter)FindResource("CustomerStatusConverter")));
                creditStatus.Children.Add(creditStatusLabel);
                actions.Children.Add(creditStatus);

                // Default vertical orientation stacks the verify button above the info icon.
                var buttons = new StackLayout();

                var verifyButton = new SfButton
                {
                    Margin = new Thickness(0, 0, 16, 0),
                    AutomationId = "btnVerify",
                    HeightRequest = 26
                };
                verifyButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerifyButtonVisible"));
                verifyButton.SetBinding(SfButton.CommandProperty, new Binding("VerifyCommand"));
                verifyButton.Style = (Style)FindResource("MainButtonRounded");
                // Set after the style is applied. As a local value it takes precedence over any
                // style setter for the same property.
                verifyButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30));

                var verifyLabel = new Label
                {
                    Padding = new Thickness(16, 0),
                    FontFamily = (string)FindResource("Montserrat-SemiBold"),
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                verifyLabel.SetDynamicResource(Label.TextColorProperty, "ButtonTextColor");
                // The markup extension is called directly with no service provider. The text is
                // resolved once when the row is built and is a plain string afterwards.
                verifyLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Verify" }).ProvideValue(null);
                verifyButton.Content = verifyLabel;
                buttons.Children.Add(verifyButton);

                var infoIcon = new Label
                {
                    Padding = new Thickness(0, 0, 16, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // Gives each row's icon a distinct automation id, for example CompanyName "North"
                // becomes "iconNorth".
                infoIcon.SetBinding(Element.AutomationIdProperty, new Binding("CompanyName", stringFormat: "icon{0}"));
                infoIcon.Style = (Style)FindResource("IconFontArclight");
                infoIcon.Text = "\uE885";
                infoIcon.SetDynamicResource(Label.TextColorProperty, "LightGray");
                infoIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
                infoIcon.VerticalTextAlignment = TextAlignment.End;

                var infoTap = new TapGestureRecognizer();
                // FindAncestorBindingContext walks up the element tree to the first ancestor whose
                // BindingContext is a CustomersViewModel and takes the command from it. The "."
                // parameter below passes the row's own customer item.
                infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectCustomerToViewInfoCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CustomersViewModel))));
                infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                infoIcon.GestureRecognizers.Add(infoTap);
                buttons.Children.Add(infoIcon);
                actions.Children.Add(buttons);
                root.Children.Add(actions);

                // Row separator
                var separator = new BoxView
                {
                    Margin = new Thickness(16, 0)
                };
                // Spanning all columns with End alignment puts the separator along the bottom of
                // the row. Being added last, it is drawn above the other children.
                Grid.SetColumnSpan(separator, 3);
                separator.Style = (Style)FindResource("Separator");
                separator.VerticalOptions = LayoutOptions.End;
                root.Children.Add(separator);

                return root;
            }

            private static object FindResource(string key)
            {
                // Searches only Application.Current.Resources, so Application.Current must exist
                // and page-level resources are not seen. A missing key yields null, which the
                // Style, string and IValueConverter casts accept silently but the Color cast does
                // not.
                return Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
