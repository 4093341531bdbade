using System.Reactive.Linq;
using System.Reactive.Subjects;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Helpers;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlFilePath("Pages/NewProductSelectionPage.xaml")]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
    }
}
