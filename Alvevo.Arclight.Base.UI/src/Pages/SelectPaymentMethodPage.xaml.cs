/*
 * Page for choosing a payment method; its only logic keeps an expander from changing state while
 * the view model reports instant selection.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using Syncfusion.XForms.Expander;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SelectPaymentMethodPage : BaseContentPage<SelectPaymentMethodViewModel>
    {
        public SelectPaymentMethodPage()
        {
            InitializeComponent();
        }
        private void SfExpander_Expanding(object sender, ExpandingAndCollapsingEventArgs e)
        {
            // Setting Cancel stops the pending expander change, so in instant-selection mode the
            // expander stays as it is.
            if (ViewModel.IsInstantSelection)
                e.Cancel = true;
        }
    }
}
