using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Entities;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.SfSignaturePad.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Alvevo.Arclight.Base.UI.Pages;

[MvxContentPagePresentation(WrapInNavigationPage = true)]
public partial class CouponDetailsPage : BaseContentPage<CouponDetailsViewModel>
{
}
