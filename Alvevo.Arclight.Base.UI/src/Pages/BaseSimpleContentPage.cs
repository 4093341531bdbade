/*
 * Declares a page that adds nothing to BaseParentContentPage, so it gets the presentation override
 * and lifecycle handling without BaseContentPage's template and slots.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public class BaseSimpleContentPage<TViewModel> : BaseParentContentPage <TViewModel>, IMvxOverridePresentationAttribute where TViewModel : class, IMvxViewModel
    {
        public BaseSimpleContentPage()
        {
        }
    }
}
