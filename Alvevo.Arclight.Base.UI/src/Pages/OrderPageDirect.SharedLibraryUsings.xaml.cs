using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary;
using MvvmCross.Forms.Presenters.Attributes;
using System.Reactive.Disposables;
using System.Runtime;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
    }
}
