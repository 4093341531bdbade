using Alvevo.Arclight.Base.Core.Entities;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Controls.Message;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ListItemPickerSetup = Alvevo.Arclight.Base.UI.Controls.ListItemPickerSetup;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {}
}
