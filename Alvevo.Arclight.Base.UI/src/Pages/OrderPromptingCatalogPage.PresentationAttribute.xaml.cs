using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Search;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.CustomRenderers;
using Alvevo.Arclight.Base.UI.Helpers;
using Alvevo.Arclight.Base.UI.Resources;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using System.Reactive.Disposables;
using ReactiveUI;
using Syncfusion.SfBadgeView.XForms;
using Xamarin.CommunityToolkit.Effects;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
    {
    }
}
