/*
 * Code-behind for a content page bound to CustomerStatementViewModel through the generic base
 * page, which MvvmCross presents wrapped in a navigation page; the layout itself comes from the
 * page's XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Ressources.Translations;
using EffectiveLib.ViewModels.Base;
using Alvevo.Arclight.Base.Core.Models;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.DataSource.Extensions;
using Alvevo.SharedLibrary.Extentions;

namespace Alvevo.Arclight.Base.UI.Pages
{
    //WrapInNavigationPage : For Popup/Modal page should be set as false
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CustomerStatementPage : BaseContentPage<CustomerStatementViewModel>
    {
        public CustomerStatementPage()
        {
            // Builds the XAML-defined controls; any code touching named elements must run after
            // this call.
            InitializeComponent();
        }
    }
}
