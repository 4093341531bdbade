/*
 * Home page view, typed to HomeViewModel through its generic base page, with XAML compiled at
 * build time.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using Xamarin.Forms.Xaml;
    using Alvevo.Arclight.Base.Core.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : BaseSimpleContentPage<HomeViewModel>
    {
        public HomePage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
