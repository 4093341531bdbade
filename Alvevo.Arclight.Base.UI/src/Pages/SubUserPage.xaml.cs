/*
 * Xamarin.Forms page tied to SubUserViewModel through BaseContentPage, with its layout compiled
 * from XAML at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubUserPage : BaseContentPage<SubUserViewModel>
    {
        public SubUserPage()
        {
            // Builds the controls declared in XAML; named elements cannot be used before this
            // call.
            InitializeComponent();
        }
    }
}
