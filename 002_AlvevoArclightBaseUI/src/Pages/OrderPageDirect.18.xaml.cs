#region

using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Common.Interfaces;
using Alvevo.Arclight.Base.Common.ViewModels;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enumerations;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Constants;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Enumerations;
using Alvevo.Arclight.Base.UI.Models;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.UI.ViewCells;
using Alvevo.SharedLibrary.Core;
using Essential.Views.Abstractions;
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
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
    }
}
