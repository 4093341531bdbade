/*
 * A Xamarin.Forms page typed to NewSerialNumberViewModel through BaseContentPage, with its XAML
 * compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSerialNumberPage : BaseContentPage<NewSerialNumberViewModel>
    {
        public NewSerialNumberPage()
        {
            // Builds the controls declared in the XAML, and named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
