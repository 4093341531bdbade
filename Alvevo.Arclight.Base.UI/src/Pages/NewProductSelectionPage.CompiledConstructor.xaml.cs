/*
 * Code-behind for a page tied to NewProductSelectionViewModel, whose XAML is compiled at build
 * time and which MvvmCross presents inside a navigation page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {

        public NewProductSelectionPage()
        {
            // Builds the controls declared in XAML, so it must run before any code that uses them.
            InitializeComponent();
            #region additional initializations/code
            #endregion
        }

    }
}
