using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.Models;
using Syncfusion.ListView.XForms;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {

    }
}
