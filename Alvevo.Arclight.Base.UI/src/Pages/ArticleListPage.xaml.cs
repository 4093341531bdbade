/*
 * Code-behind for a compiled XAML article list page, typed on ArticleListViewModel through its
 * generic base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleListPage : BaseContentPage<ArticleListViewModel>
    {
        public ArticleListPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
