using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SuppliersPage : BaseContentPage<SuppliersViewModel>
    {
    }
}
