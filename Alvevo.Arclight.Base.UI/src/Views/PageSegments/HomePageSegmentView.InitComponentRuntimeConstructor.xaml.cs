/*
 * Gives HomePageSegmentView, a XAML-compiled BaseSimpleContentView, a parameterless constructor
 * that sets up the view at runtime.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        public HomePageSegmentView()
        { 
            // After the base constructor, this call is the only construction step, so the view's
            // state when created comes from __InitComponentRuntime.
            __InitComponentRuntime();
        }
    }
}
