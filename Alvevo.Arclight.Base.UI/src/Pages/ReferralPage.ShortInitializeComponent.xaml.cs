/*
 * Builds the referral page in code, binding its labels and buttons to the view model.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class ReferralPage : BaseContentPage<ReferralViewModel>
	{
		/// <summary>
		/// The overlay goes into the grid last so it draws over the scrolling content when visible.
		/// </summary>
		private void InitializeComponent()
		{
			this.SetBinding(Page.TitleProperty, nameof(ReferralViewModel.Title));

			var popupOverlay = new ContentView
			{
				BackgroundColor = Color.FromRgba(0, 0, 0, 0.4)
			};
			popupOverlay.SetBinding(VisualElement.IsVisibleProperty, nameof(BaseViewModel.IsPopupVisible));

			var titleLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			titleLabel.SetBinding(Label.TextProperty, nameof(ReferralViewModel.Title));

			var referredCountLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center
			};
			referredCountLabel.SetBinding(Label.TextProperty, nameof(ReferralViewModel.ReferredCount));

			var referralCodeLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			referralCodeLabel.SetBinding(Label.TextProperty, nameof(ReferralViewModel.ReferralCode));

			var copyButton = new Button
			{
				Text = "Copy"
			};
			copyButton.SetBinding(Button.CommandProperty, nameof(ReferralViewModel.CopyReferralCommand));

			var inviteButton = new Button
			{
				Text = "Invite a friend"
			};
			inviteButton.SetBinding(Button.CommandProperty, nameof(ReferralViewModel.InviteAFriendCommand));

			var howItWorksLabel = new Label();
			howItWorksLabel.SetBinding(Label.TextProperty, nameof(ReferralViewModel.HowItWorks));

			var body = new StackLayout
			{
				Padding = new Thickness(16),
				Spacing = 12,
				Children =
				{
					titleLabel,
					referredCountLabel,
					referralCodeLabel,
					copyButton,
					inviteButton,
					howItWorksLabel
				}
			};

			var root = new Grid();
			root.Children.Add(new ScrollView { Content = body });
			root.Children.Add(popupOverlay);

			Content = root;
		}
	}
}
