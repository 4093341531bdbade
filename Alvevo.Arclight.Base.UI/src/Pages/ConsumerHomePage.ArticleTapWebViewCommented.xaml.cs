/*
 * Opens a tapped article in an in-app web view. The constructor subscribes the list's tap handler,
 * and the handler builds a URL with app query flags and a title, then shows a ContentWebView. On
 * iOS it first trims the navigation stack to its root page and pops one modal, then presents the
 * web view modally; other platforms push it onto the navigation stack.
 */
using System;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Middlewares;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumerHomePage : BaseContentPage<ConsumerHomeViewModel>
    {
        public ConsumerHomePage()
        {
            
            // Named XAML elements such as articleListView are only assigned here, so the null
            // check and subscription must come after this call.
            InitializeComponent();
            HideBottomTabbar?.Invoke(this, new EventArgs());
            This.AppDelegate = this;
            if(articleListView != null)
            {
                articleListView.ItemTapped += ArticleListView_ItemTapped;
            }
            
        }
        /// <summary>
        /// Because this is an async void event handler, the try/catch is the only place exceptions
        /// from navigation are handled.
        /// </summary>
        private async void ArticleListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            
            try
            {
                // Taps on items that are not WpArticle, or whose Link is null or empty, do
                // nothing.
                if (e.DataItem is Alvevo.Arclight.Base.Core.Models.WordPress.WpArticle article && !string.IsNullOrEmpty(article.Link))
                {
                    var isIos = Device.RuntimePlatform == Device.iOS;
                    // For a Link L, iOS gets L?is_mobileapp=true&skipClosePopup=true and other
                    // platforms get L?is_mobileapp=true.
                    var url = isIos
                    ? $"{article.Link}?is_mobileapp=true&skipClosePopup=true"
                    : $"{article.Link}?is_mobileapp=true";
                    // Falls back to "Artikel" when Title or its Rendered text is null.
                    var pageTitle = article.Title?.Rendered ?? "Artikel";

                    // iOS: Step 1 - Force close ALL content pages first
                    if (Device.RuntimePlatform == Device.iOS && base.Navigation.NavigationStack.Count > 0)
                    {
                        // Keep ONLY the root page (first page) in stack
                        int stackCount = base.Navigation.NavigationStack.Count;
                        if (stackCount > 1)
                        {
                            // Removes from the top down to index 1, so the root at index 0 stays;
                            // with 4 pages it removes indices 3, 2, then 1.
                            for (int i = stackCount - 1; i > 0; i--)
                            {
                                base.Navigation.RemovePage(base.Navigation.NavigationStack[i]);
                            }
                        }
                        
                        // Close any modal stack
                        if (base.Navigation.ModalStack.Count > 0)
                        {
                            // Pops only the topmost modal, not the whole modal stack.
                            await base.Navigation.PopModalAsync(false);
                        }
                    }
                    
                    // Navigate to ContentWebView
                    var webViewPage = new ContentWebView {
                        HuaweiPay2BaseUrl = url, 
                        Title = pageTitle, 
                        DefaultBackButtonType = BackButtonType.ArrowLeftWhiteButton,
                        DefaultToolbarBagroundColor= Color.Black
                    };
                    
                    // Hide bottom tabbar for iOS when opening web view
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // The event is raised with the web view page as sender, before that page
                        // is shown.
                        HideBottomTabbar?.Invoke(webViewPage, new EventArgs());
                    }
                    
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // Shown modally on iOS, so it sits above the trimmed stack rather than
                        // being pushed into it.
                        await base.Navigation.PushModalAsync(webViewPage);
                    }
                    else
                    {
                        await base.Navigation.PushAsync(webViewPage);
                    }
                            
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
