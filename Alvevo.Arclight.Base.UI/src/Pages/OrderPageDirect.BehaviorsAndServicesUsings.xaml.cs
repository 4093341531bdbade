#region

using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Services;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Humanizer;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Keyboard = Xamarin.Forms.Keyboard;
using ListView = Xamarin.Forms.ListView;
using TextAlignment = Xamarin.Forms.TextAlignment;

#endregion

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
    }
}
