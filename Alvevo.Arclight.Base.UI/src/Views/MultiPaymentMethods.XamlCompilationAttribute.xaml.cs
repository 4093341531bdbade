using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Helpers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.Interfaces;
using Syncfusion.ListView.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Alvevo.Base.Core;
using Alvevo.Arclight.Base.Core.Models;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiPaymentMethods : StackLayout
    {
    }
}
