/*
 * Builds, in code, the placeholder shown on the photo attachment page: a stack with an
 * empty-search graphic above a translated "NoAttachment" message.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PhotoAttachmentTaskPage : BaseContentPage<PhotoAttachmentTaskViewModel>
    {
        /// <summary>
        /// Each call returns a fresh view tree, so no state is shared between callers.
        /// </summary>
        private View CreateLoadingView()
        {
            // The label text comes from calling the translate markup extension directly with a
            // null service provider, so it is resolved once when the view is built.
            return new StackLayout()
            {
                HeightRequest = 300,
                Children =
                {
                    new Views.ThemeThumbs.EmptySearchView(),
                    new Label()
                    {
                        Style = (Style)Application.Current.Resources["LabelMain"],
                        FontSize = 20,
                        Text = (string)new UI.Resources.TranslateExtension { Text = "NoAttachment" }.ProvideValue(null),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    }
                },
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

    }
}
