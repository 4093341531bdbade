using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.UI.Resources;
using MvvmCross.Forms.Presenters.Attributes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.XForms.ComboBox;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Alvevo.SharedLibrary.Models;
using Stormlion.PhotoBrowser;
using ImageSource = Xamarin.Forms.ImageSource;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect> { }
}
