using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Messages;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utility;
using Alvevo.Arclight.Base.UI.Utility;
using Essential.LocalNotification;
using FFImageLoading;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFCachedImage = FFImageLoading.Forms.CachedImage;
using AndroidBatchNumberEntry = Alvevo.Arclight.Base.UI.CustomView.BatchNumberEntry;
using Alvevo.Arclight.Base.Core.Utility.Text;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
    }
}
