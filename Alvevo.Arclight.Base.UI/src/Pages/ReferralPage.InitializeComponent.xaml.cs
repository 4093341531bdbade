/*
 * Builds the referral page's controls in code: a bound title in the top bar, and a scrollable
 * column of translated texts, a card with the referred count, referral code, copy and invite
 * commands, and HTML how-it-works text, all bound to the view model.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class ReferralPage : BaseContentPage<ReferralViewModel> {
        // The page itself under the name its XAML pages give it ("This"), set by InitializeComponent.
        ReferralPage This;

        private void InitializeComponent() {
            if (StyleId == null) {
                StyleId = "This";
            }
            This = this;

            SetBinding(TitleProperty, new Binding("Title"));
            SetValue(HideBackButtonProperty, false);
            SetBinding(IsPopupVisibleProperty, new Binding("IsPopupVisible"));
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Top bar
            var topBarGrid = new Grid { RowSpacing = 0 };
            topBarGrid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            var titleLabel = new Label {
                Style = (Style)FindStaticResource("HeaderTitleLeft")
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            topBarGrid.Children.Add(titleLabel);
            SetValue(TopBarContentProperty, topBarGrid);

            // Page content
            var contentGrid = new Grid {
                BackgroundColor = (Color)FindStaticResource("GreyBaseBackground"),
                RowSpacing = 0
            };
            contentGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto"));

            var mainLayout = new StackLayout {
                Padding = new Thickness(16, 16, 16, 0),
                Orientation = StackOrientation.Vertical,
                Spacing = 20
            };
            CompressedLayout.SetIsHeadless(mainLayout, true);

            // Earn message
            var earnLayout = new StackLayout {
                Margin = new Thickness(0, 0, 0, 6),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var earnLabel = new Label {
                Style = (Style)FindStaticResource("LabelPricing"),
                FontSize = 24,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Translate("YouLlEarnIfYouReferSomeone")
            };
            earnLayout.Children.Add(earnLabel);
            mainLayout.Children.Add(earnLayout);

            // Refer a friend message
            var referFriendLayout = new StackLayout {
                Margin = new Thickness(0, 0, 0, 6),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var referFriendLabel = new Label {
                FontSize = 13,
                Style = (Style)FindStaticResource("LabelSecondary"),
                Text = Translate("ReferFriend")
            };
            referFriendLayout.Children.Add(referFriendLabel);
            mainLayout.Children.Add(referFriendLayout);

            // Referral card
            var cardLayout = new StackLayout {
                Margin = new Thickness(0, 6, 0, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var cardBorder = new SfBorder {
                Padding = new Thickness(0),
                CornerRadius = new Thickness(16),
                BorderWidth = 1,
                BorderColor = Color.LightGray,
                Style = (Style)FindStaticResource("SFBorderFAB"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var cardContent = new StackLayout {
                Padding = new Thickness(20)
            };

            // Referred count
            var referredLayout = new StackLayout {
                Margin = new Thickness(0, 10, 0, 16),
                VerticalOptions = LayoutOptions.Center
            };
            var successLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("LabelSecondary"),
                FontSize = 13,
                Text = Translate("YoureSuccessfullyReferred"),
                VerticalTextAlignment = TextAlignment.Center
            };
            referredLayout.Children.Add(successLabel);

            var referredCountLabel = new Label {
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("LabelSecondary")
            };
            var referredText = new FormattedString();
            var countSpan = new Span {
                Style = (Style)FindStaticResource("LabelSecondaryBold"),
                FontSize = 14
            };
            countSpan.SetDynamicResource(Span.TextColorProperty, "PrimaryColor");
            countSpan.SetBinding(Span.TextProperty, new Binding("ReferredCount"));
            referredText.Spans.Add(countSpan);
            referredText.Spans.Add(new Span { Text = "  " });
            var friendsSpan = new Span {
                Style = (Style)FindStaticResource("LabelSecondaryBold"),
                FontSize = 14,
                Text = Translate("Friends")
            };
            referredText.Spans.Add(friendsSpan);
            referredCountLabel.FormattedText = referredText;
            referredLayout.Children.Add(referredCountLabel);
            cardContent.Children.Add(referredLayout);

            // Referral code with copy button
            var codeGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            codeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            codeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            var codeBorder = new SfBorder {
                Margin = new Thickness(0),
                BorderColor = Color.LightGray,
                BorderWidth = 1,
                CornerRadius = new Thickness(6, 0, 0, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                Style = (Style)FindStaticResource("SFBorderInputField")
            };
            Grid.SetRow(codeBorder, 0);
            Grid.SetColumn(codeBorder, 0);
            var codeLabel = new Label {
                Style = (Style)FindStaticResource("LabelSecondary"),
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindStaticResource("Montserrat-SemiBold"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            codeLabel.SetBinding(Label.TextProperty, new Binding("ReferralCode"));
            codeLabel.SetDynamicResource(Label.TextColorProperty, "ButtonTextColor");
            codeBorder.Content = codeLabel;
            codeGrid.Children.Add(codeBorder);

            var copyButton = new SfButton {
                HeightRequest = 40,
                Style = (Style)FindStaticResource("MainButton"),
                Text = Translate("Copy")
            };
            Grid.SetRow(copyButton, 0);
            Grid.SetColumn(copyButton, 1);
            copyButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0, 6, 6, 0));
            copyButton.SetBinding(SfButton.CommandProperty, new Binding("CopyReferralCommand"));
            codeGrid.Children.Add(copyButton);
            cardContent.Children.Add(codeGrid);

            // Invite button
            var inviteButton = new SfButton {
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindStaticResource("MainButton"),
                Text = Translate("InviteAFriend")
            };
            inviteButton.SetBinding(SfButton.CommandProperty, new Binding("InviteAFriendCommand"));
            inviteButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30));
            cardContent.Children.Add(inviteButton);

            cardBorder.Content = cardContent;
            cardLayout.Children.Add(cardBorder);
            mainLayout.Children.Add(cardLayout);

            // How it works
            var howItWorksLayout = new StackLayout {
                Margin = new Thickness(0, 0, 0, 4),
                Spacing = 0
            };
            var howItWorksLabel = new Label {
                Margin = new Thickness(0, 0, 0, 4),
                TextType = TextType.Html,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindStaticResource("LabelSecondary")
            };
            howItWorksLabel.SetBinding(Label.TextProperty, new Binding("HowItWorks"));
            howItWorksLayout.Children.Add(howItWorksLabel);
            mainLayout.Children.Add(howItWorksLayout);

            var scrollView = new ScrollView {
                Content = mainLayout
            };
            contentGrid.Children.Add(scrollView);
            Content = contentGrid;
        }

        private object FindStaticResource(string key) {
            // Page resources win over application resources; a key found in neither throws rather
            // than returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private static string Translate(string key) {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
