/*
 * Handles the print image button in the order item templates by printing the order bound to the
 * tapped view.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTemplates2 : ResourceDictionary
    {
        private async void ImageButton_OnClicked(object sender, System.EventArgs e)
        {
            var order = (sender as View).BindingContext as OrderItemViewModel;
            var success = await order.PrintAsync();
            // PrintAsync reports failure by returning false, and that case shows a three-second
            // toast.
            if (!success)
                UserDialogs.Instance.Toast("An Unexpected Error Occurred", System.TimeSpan.FromMilliseconds(3000));
        }
    }

}
