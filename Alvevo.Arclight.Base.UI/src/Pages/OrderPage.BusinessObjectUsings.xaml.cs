using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Humanizer;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.UI.Effects;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.Core.BusinessObjects.DocumentPosting;
using Alvevo.Arclight.Base.UI.Common;
using MvvmCross.Forms.Presenters.Attributes;
using Newtonsoft.Json;
using Alvevo.Arclight.Base.Core.BusinessObjects.Common;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
    }
}
