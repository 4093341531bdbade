/*
 * Builds the sync manager page's visual elements from its XAML markup at construction, with the
 * page typed to SyncManagerViewModel through its generic base page class.
 */
using Alvevo.Arclight.Base.Core.AppModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.UI.Resources;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Syncfusion.XForms.Border;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SyncManagerPage : BaseContentPage<SyncManagerViewModel>
    {
        public SyncManagerPage()
        {
            // Loads this page's XAML, so named elements stay null until this call; any constructor
            // code that touches them must come after it.
            InitializeComponent();
        }
    }
}
