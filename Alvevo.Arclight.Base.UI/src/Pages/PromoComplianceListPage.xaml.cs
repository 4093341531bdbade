/*
 * A compliance list page whose layout is defined in XAML and tied to PromoComplianceListViewModel
 * through its BaseContentPage base; its constructor only builds that layout.
 */
using System.CodeDom.Compiler;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.UI.Views;

using Syncfusion.SfMaps.XForms;
using Syncfusion.SfComboBox.XForms;
using static Xamarin.Essentials.Permissions;
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PromoComplianceListPage : BaseContentPage<PromoComplianceListViewModel>
    {     
        public PromoComplianceListPage()
        {
            // Loads the page's XAML markup and creates its named elements, so any code that uses
            // them must come after this call.
            InitializeComponent();
        }
    }
}
