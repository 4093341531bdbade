/*
 * Builds the page from its compiled XAML and then binds it to a new PhotoAttachmentTaskViewModel,
 * so every binding declared in the markup resolves against that view model.
 */
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.CommunityToolkit.Extensions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Disposables;


using Microsoft.AppCenter.Analytics;

using TTG;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.UI.Pages.TaskPopUps;
using Alvevo.Arclight.Base.UI.Tablet.CustomReusableComponents;
using Alvevo.SharedLibrary.Common.HttpServices;
using Alvevo.Arclight.Base.UI.CustomReusableComponents;
using ReactiveUI;
using Stormlion.PhotoBrowser;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Media;


using Alvevo.SharedLibrary.Common;
using SkiaSharp;
using Alvevo.Arclight.Base.UI.Pages.CustomReusableComponents;
using Alvevo.Arclight.Base.UI.Pages.NewProjectTab;
using ZXing.Net.Mobile.Forms;
using Alvevo.Arclight.Base.UI.Pages.EquipmentTabs;
using Alvevo.Arclight.Base.UI.Pages.TaskCustomComponents.AttachmentComponents;
using Syncfusion.XForms.Pdf.Barcode;
using Alvevo.Arclight.Base.UI.Pages.TaskCustomComponents.CustomControlComponents;
using Alvevo.Arclight.Base.UI.Pages.TaskCustomComponents;
using Syncfusion.XForms.Core;
using Syncfusion.ListView.XForms.ListViewHelpers;
using Alvevo.SharedLibrary.Messages;

namespace Alvevo.Arclight.Base.UI.Pages
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAttachmentTaskPage : BaseContentPage<PhotoAttachmentTaskViewModel>
    {
		/// <summary>
		/// Each page instance creates its own view model, so no view model state is shared between
		/// two instances of this page.
		/// </summary>
		public PhotoAttachmentTaskPage ()
		{
			// Creates the controls declared in XAML; code that uses named elements must run after
			// this call.
			InitializeComponent ();

            // Xamarin.Forms passes BindingContext down the visual tree, so child controls without
            // their own context also bind to this view model.
            BindingContext = new PhotoAttachmentTaskViewModel();
        }
	}
}
