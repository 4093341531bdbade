using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Configuration;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.PerformanceReview;
using Alvevo.Arclight.Base.UI.Pages.PerformanceReview;
using Alvevo.Arclight.Base.Controls;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.PerformanceReview;
using Alvevo.Arclight.Base.Core.Services.MeasureLog.Gesture;
using Alvevo.Arclight.Base.UI.Assets;
using Alvevo.Arclight.Base.UI.Assets.Constants;
using Alvevo.Arclight.Base.UI.Enums;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.SharedLibrary.Models.Enums;
using Alvevo.SharedLibrary.Resources;
using MvvmCross.Forms.Presenters.Attributes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PullToRefresh;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Xamarin.CommunityToolkit.Extensions;
using Syncfusion.XForms.ProgressBar;
using Alvevo.Arclight.Base.UI.Templates;
using Alvevo.Arclight.Base.UI.Pages.PerformanceReview.Templates.List;
using Xamarin.Forms;
using Alvevo.SharedLibrary.Models;
using Syncfusion.DataSource.Interfaces;
using Stormlion.PhotoBrowser;
using ImageSource = Xamarin.Forms.ImageSource;
using Alvevo.Arclight.Base.UI.Images.Images;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect> { }
}
