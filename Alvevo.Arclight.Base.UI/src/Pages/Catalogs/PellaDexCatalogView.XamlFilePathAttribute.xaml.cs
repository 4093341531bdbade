using Alvevo.Arclight.Base.Core.BaseModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Utils;
using Alvevo.Arclight.Base.UI.Views;
using Essential.Controls.Flyout;
using Newtonsoft.Json;
using Syncfusion.DataSource;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TabView;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [XamlFilePath("Pages/Catalogs/PellaDexCatalogView.xaml")]
    public partial class PellaDexCatalogView : BaseSimpleContentView
    {
    }
}
