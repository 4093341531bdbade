/*
 * Static helpers for view models: file image sources, a WhatsApp link opened through the injected
 * browser, grid rows, and a name label chosen by configuration. They also cover a cart-name check,
 * article lists built from fetched posts with click commands, image URLs pulled from HTML with
 * HtmlAgilityPack, fallback JSON deserialization and plain browser opening. Most catch nothing;
 * the image and JSON helpers log errors and return a fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using FFImageLoading;
using MvvmCross.Navigation;
using Plugin.BLE.Abstractions.Contracts;
using QRCoder;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core
{
    public static class UiUtils
    {
        #region Image

        public static ImageSource GetImageSourceFromFilePath(string filePath)
        {
            try
            {
                // Errors are logged and null is returned, so callers must accept a null image
                // source.
                return ImageSource.FromFile(filePath);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return null;
            }
        }

        #endregion

        #region Whatssap
        internal static async Task<bool> SendWhatsappMessageAsync(this Xamarin.Essentials.Interfaces.IBrowser browser, string phone, string message)
        {
            // Escaping keeps spaces and symbols from breaking the query string, e.g. "Hi & bye"
            // becomes "Hi%20%26%20bye"; the phone is inserted unescaped.
            message = Uri.EscapeDataString(message);
            string url = $"https://wa.me/{phone}?text={message}";

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // iOS opens the link externally and Android in the system-preferred browser; on
                // any other platform nothing opens, yet true is still returned.
                if (AnalyticsServiceUtil.IsUsingIos)
                {
                    await browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.External);
                }
                else if (AnalyticsServiceUtil.IsUsingAndroid)
                {
                    await browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                }
            });

            return true;
        }


        #endregion

        #region Grid

        internal static RowDefinition CreateRowDefinitionByHeight(double height)
        {
            // An absolute row height in device-independent units.
            return new RowDefinition
            {
                Height = new GridLength(height)
            };
        }
        #endregion

        #region UserDetail

        internal static string GetFirstNameText(IAppConfigurationService appConfig)
        {
            // Direct B2C configurations use the FullNameAsPerIC resource instead of FirstName.
            if (appConfig.IsDirectB2C)
                return AppResource.FullNameAsPerIC;
            else
                return AppResource.FirstName;
        }
        #endregion

        #region Submission Cart
        internal static bool IsSubmissionCart(this IAddToCartContainer source)
        {
            // A null name counts as empty; trimming and ignoring case make " submissioncart "
            // match too.
            return (source.CartName?? "").Trim().Equals("SubmissionCart", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
        #region Web Scrapping

        internal static async Task<List<Models.WordPress.WpArticle>> GetArticleListFromApiAsync(IFetchService fetchService,
            Models.Alvevo.Supplier currentSupplier,
            IMvxNavigationService navigation,
            int pageNumber,
            int pageSize)
        {
            var list = await fetchService.GetPostsAsync(currentSupplier, "Article", pageNumber, pageSize);
            // A null result becomes an empty list; each post is wrapped with a command that opens
            // its detail page.
            return (list ?? new List<Models.WordPress.WpPost>()).Select(i => new Models.WordPress.WpArticle(i, GetOnClickCommand(i, navigation))).ToList();
        }
        static Command GetOnClickCommand(Models.WordPress.WpPost source, IMvxNavigationService navigation)
        {
             return new Command(async () => await GoToArticleDetailPageAsync(source, navigation));
        }

        static async Task<bool> GoToArticleDetailPageAsync(Models.WordPress.WpPost source, IMvxNavigationService navigation)
        {
            return await NavigationExtensions.GoToArticleDetailPageAsync(navigation, source);
        }

        public static string HtmlParsing(string html)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            // Returns the first img element's src, or null when there is no img or it has no src.
            return doc.DocumentNode.Descendants("img").FirstOrDefault()?.GetAttributeValue("src", null);
        }
        public static List<string> HtmlParsingWithManyImages(string html)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            var images = doc.DocumentNode.Descendants("img");
            var result = new List<string>();
            foreach (var image in images.ToList())
            {
                // A missing src adds a null entry, so the list has one item per img element in
                // document order.
                result.Add(image.GetAttributeValue("src", null));
            }
      
                return result;
        }
        #endregion

        
        public static T Deserialize<T>(string json, T defaultValue = null) where T: class
        {
            try
            {
               // Parse errors are logged and defaultValue, null unless given, is returned; the
               // class constraint makes that null default possible.
               return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return defaultValue;
            }
        }


        public static async Task<bool> TryOpenInBrowserAsync(string url)
        {
            // Exceptions from OpenAsync are not caught here; true is returned whenever the call
            // completes.
            await Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            return true;
        }
    }
}
