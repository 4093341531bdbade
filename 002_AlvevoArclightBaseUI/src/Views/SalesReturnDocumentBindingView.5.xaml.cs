using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.EventMessaging;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.UI.ControlTemplates;
using Alvevo.Arclight.Base.UI.Fab;
using Alvevo.Arclight.Base.UI.Framework;
using Alvevo.Arclight.Base.UI.Framework.Navigation;
using Alvevo.Arclight.Base.UI.Helpers;
using Alvevo.SharedLibrary;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Framework.MessagingService;
using Syncfusion.SfComboBox.XForms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class SalesReturnDocumentBindingView : ContentView
    {
    }
}
