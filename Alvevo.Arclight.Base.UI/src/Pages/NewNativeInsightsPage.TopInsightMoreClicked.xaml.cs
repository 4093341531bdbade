/*
 * Handles a tap on a top-insight item's more control. It finds the matching customer or product
 * item in one of two list pairs chosen by ItemType, builds a text from that item's stock, SKU and
 * measurement, and shows the text in a popup titled with the item's name.
 */
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Pages;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Common;
using Syncfusion.XForms.ComboBox;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NewNativeInsightsPage : BaseContentPage<NewNativeInsightsViewModel>
    {
        #region Event

        private async void TopInsightMoreClicked(object sender, System.EventArgs e)
        {
            var model = (sender as BindableObject).BindingContext as TopInsightCustomerProductItemViewModel;
            int i = model.IndexNumber;

            // Matching IsProduct as well as IndexNumber keeps a customer from matching a product
            // with the same index in the concatenated lists. ItemType 0 searches the All lists and
            // any other value searches the Selected lists.
            TopInsightCustomerProductItemViewModel vm = ItemType == 0 ?
                AllCustomersTopInsights.Concat(AllProductsTopInsights).FirstOrDefault(r => r.IsProduct == model.IsProduct && r.IndexNumber == i) :
                SelectedCustomersTopInsights.Concat(SelectedProductsTopInsights).FirstOrDefault(r => r.IsProduct == model.IsProduct && r.IndexNumber == i);

            // Each part is added only when it is not empty, with no separator between them. For
            // example, stock "5", SKU "A1" and measurement "kg" give the orderable label followed
            // by ":5A1kg".
            string list = "";
            if (string.IsNullOrEmpty(vm.StockAmount) == false)
            {
                list += LocalizeObj.I18n_orderable + ":" + vm.StockAmount;
            }
            if (string.IsNullOrEmpty(vm.Sku) == false)
            {
                list += vm.Sku;
            }
            if (string.IsNullOrEmpty(vm.Measurement) == false)
            {
                list += vm.Measurement;
            }
            await App.Current.MainPage.Navigation.PushPopupAsync(new CommonSingleLabelPopup(list, vm.Name));
        }
        #endregion
    }
}
