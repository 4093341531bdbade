using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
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
            
            InitializeComponent();
            HideBottomTabbar?.Invoke(this, new EventArgs());
            This.AppDelegate = this;
            if(articleListView != null)
            {
                articleListView.ItemTapped += ArticleListView_ItemTapped;
            }
            
        }
        private async void ArticleListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            
            try
            {
                if (e.DataItem is Alvevo.Arclight.Base.Core.Models.WordPress.WpArticle article && !string.IsNullOrEmpty(article.Link))
                {
                    var isIos = Device.RuntimePlatform == Device.iOS;
                    var url = isIos
                    ? $"{article.Link}?is_mobileapp=true&skipClosePopup=true"
                    : $"{article.Link}?is_mobileapp=true";
                    var pageTitle = article.Title?.Rendered ?? "Artikel";
#if ANDROID
                    var task = new Task(()=>{
                        _ = Navigation.PushAsync(new ContentWebView { 
                            HuaweiPay2BaseUrl = url, 
                            Title = pageTitle, 
                            DefaultBackButtonType = BackButtonType.ArrowLeftWhiteButton,
                            DefaultToolbarBagroundColor= Color.Black
                        });
                    });
                    task.RunSynchronously();
#else
                    // Force close any existing popup navigation stack
                    if (Navigation.ModalStack.Count > 0)
                    {
                        // Pop all modal pages
                        while (Navigation.ModalStack.Count > 0)
                        {
                            await Navigation.PopModalAsync(false);
                        }
                    }
                    
                    // Navigate to ContentWebView
                    var webViewPage = new ContentWebView { 
                        HuaweiPay2BaseUrl = url, 
                        Title = pageTitle, 
                        DefaultBackButtonType = BackButtonType.ArrowLeftWhiteButton,
                        DefaultToolbarBagroundColor= Color.Black
                    };
                    await Navigation.PushAsync(webViewPage);
#endif
                            
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
