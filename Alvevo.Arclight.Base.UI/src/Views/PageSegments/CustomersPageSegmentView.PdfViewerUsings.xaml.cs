using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Constants;
using Xamarin.Essentials;
using Humanizer;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Syncfusion.SfPdfViewer.XForms;
using FFImageLoading.Forms;
using MvvmCross;
using System.Net.Http.Headers;
using System.Drawing.Printing;
using Syncfusion.ListView.XForms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class CustomersPageSegmentView : BaseSimpleContentView
    {
    }
}
