using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Components;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.UI.Views.Components.Custom;
using Alvevo.SharedLibrary.Services.Default;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Events;
using Alvevo.Arclight.Base.Core.Helpers.Localization;
using Alvevo.Arclight.Base.Core.Constants;
using Xamarin.Essentials;
using Humanizer;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Syncfusion.SfSignaturePad.XForms;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Syncfusion.SfPdfViewer.XForms;
using Alvevo.Arclight.Base.Core.ValueWrappers;
using FFImageLoading.Forms;
using Alvevo.Arclight.Base.UI.Views.Components.Custom.Cells;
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
