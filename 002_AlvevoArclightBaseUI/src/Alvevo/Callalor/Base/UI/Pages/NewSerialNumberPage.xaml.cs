using System.Reactive.Linq;
using Alvevo.Callalor.Base.Core.BaseViewModels;
using Alvevo.Callalor.Base.Core.Models;
using Alvevo.Callalor.Base.Core.ViewModels;
using Alvevo.Callalor.Base.Core.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Callalor.Base.UI.Helpers;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSerialNumberPage : BaseContentPage<NewSerialNumberViewModel>
    {
    }
}
