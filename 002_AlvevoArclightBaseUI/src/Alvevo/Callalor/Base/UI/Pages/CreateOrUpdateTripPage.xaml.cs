using Alvevo.Callalor.Base.Core.ViewModels;
using Alvevo.Callalor.Base.UI.Helpers.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel>
    {
        public CreateOrUpdateTripPage()
        {
            // Builds the controls declared in this page's XAML; none of them exist before this
            // call.
            InitializeComponent();
        }
    }
}
