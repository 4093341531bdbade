/*
 * Shows a WpPost received as the initial parameter. It exposes a trimmed title, a formatted date,
 * a banner URL and the HTML content for binding. Every property is recomputed on each read and
 * tolerates a null parameter or null nested fields. Initialize does nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ArticleDetailsViewModel : BaseViewModel<WpPost>
    {
        public ArticleDetailsViewModel()
        {
        }

        /// <summary>
        /// Builds a new collection on each read: two auto-sized rows, then one row whose height is
        /// MainDisplayInfo.Height.
        /// </summary>
        public RowDefinitionCollection ArticleContentRowDefinition => new RowDefinitionCollection
        {
            ConstantValues.CreateAutoRowDefinition(),
            ConstantValues.CreateAutoRowDefinition(),
            UiUtils.CreateRowDefinitionByHeight(MainDisplayInfo.Height)
        };

        public override string Title => AppResource.ArticleDetails;
        /// <summary>
        /// A missing post or creation date falls back to ConstantValues.NullDate before it is
        /// formatted with the coupon date format, so this never yields null.
        /// </summary>
        public string ArticleDateText => StringUtil.Trim((InitialParameter?.CreatedAtValue ?? ConstantValues.NullDate).ToString(AppResource.CouponDateFormat));
        public string ArticleTitle => StringUtil.Trim(InitialParameter?.Title?.Rendered);
        public string ArticleContent => InitialParameter?.Content?.Rendered ?? "";
        /// <summary>
        /// True on iOS, or on any platform when the content is empty or whitespace. The Android
        /// flag below follows the same rule, so empty content makes both true.
        /// </summary>
        public bool IsIosArticleContentVisible => IsArticleContentEmpty || IsIos;
        private bool IsArticleContentEmpty => string.IsNullOrEmpty((ArticleContent ?? "").Trim());
        public bool IsAndroidArticleContentVisible => IsArticleContentEmpty || IsAndroid;

        public HtmlWebViewSource ArticleContentHtmlSource => new HtmlWebViewSource
        {
            Html = ArticleContent
        };

        public string BannerImageUrl => StringUtil.Trim(InitialParameter?.BannerImageUrl);
        public bool IsBannerImageVisible => !string.IsNullOrEmpty(BannerImageUrl);

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
