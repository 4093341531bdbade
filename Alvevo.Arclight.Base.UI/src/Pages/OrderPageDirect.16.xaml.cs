using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {

    }
}
