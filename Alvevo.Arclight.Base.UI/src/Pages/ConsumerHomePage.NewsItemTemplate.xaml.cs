/*
 * Builds the news list's item template in code and attaches it to newsStackView when the page is
 * constructed. Each item is a vertical stack of tile image, updated-date label, highlight marker,
 * title and content, each bound by property name to a WpArticle. Every one of those views gets its
 * own tap recognizer bound to the item's OnClickCommand, so a tap on any of them runs that
 * command.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConsumerHomePage : BaseContentPage<ConsumerHomeViewModel>
	{
		public ConsumerHomePage()
		{
			AfterInitialise();
			// BindableLayout creates one item from this template for each entry in newsStackView's
			// items source.
			BindableLayout.SetItemTemplate(newsStackView, CreateNewsItemTemplate());
		}

		private static DataTemplate CreateNewsItemTemplate()
		{
			// The factory runs once per item, so every item gets fresh views and recognizers.
			return new DataTemplate(() =>
			{
				var tileImage = new Image
				{
					Aspect = Aspect.AspectFill
				};
				tileImage.SetBinding(Image.SourceProperty, nameof(WpArticle.TileImageUrl));
				tileImage.GestureRecognizers.Add(CreateOnClickGesture());

				var updatedDateLabel = new Label();
				updatedDateLabel.SetBinding(Label.TextProperty, nameof(WpArticle.UpdatedDateText));
				updatedDateLabel.GestureRecognizers.Add(CreateOnClickGesture());

				var highlightMarker = new BoxView();
				// The marker is shown only while IsHighlighted is true.
				highlightMarker.SetBinding(VisualElement.IsVisibleProperty, nameof(WpArticle.IsHighlighted));
				highlightMarker.GestureRecognizers.Add(CreateOnClickGesture());

				var titleLabel = new Label
				{
					FontAttributes = FontAttributes.Bold
				};
				titleLabel.SetBinding(Label.TextProperty, nameof(WpArticle.Title));
				titleLabel.GestureRecognizers.Add(CreateOnClickGesture());

				var contentLabel = new Label();
				contentLabel.SetBinding(Label.TextProperty, nameof(WpArticle.Content));
				contentLabel.GestureRecognizers.Add(CreateOnClickGesture());

				return new StackLayout
				{
					Children =
					{
						tileImage,
						updatedDateLabel,
						highlightMarker,
						titleLabel,
						contentLabel
					}
				};
			});
		}

		/// <summary>
		/// Each call returns a new recognizer, so no view shares one with another. Its command
		/// binding resolves against the item the view is bound to.
		/// </summary>
		private static TapGestureRecognizer CreateOnClickGesture()
		{
			var tapGesture = new TapGestureRecognizer();
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(WpArticle.OnClickCommand));
			return tapGesture;
		}
	}
}
