/*
 * Code-behind for a page tied to SelectPaymentMethodViewModel through its generic base class, with
 * XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Linq.Expressions;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPaymentMethodPage : BaseContentPage<SelectPaymentMethodViewModel>
    {
        public SelectPaymentMethodPage()
        {
            // Builds the controls declared in the XAML, so it must run before any code touches
            // named elements.
            InitializeComponent();


        }
    }
}
