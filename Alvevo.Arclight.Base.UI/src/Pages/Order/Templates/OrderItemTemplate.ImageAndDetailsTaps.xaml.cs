/*
 * Makes the item's image and its details row tappable, and sends each tap to the bound line item's
 * select command.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderItemTemplate : ContentView
    {
        #region Constructor
        public OrderItemTemplate()
        {
            // This must run first because it creates itemImage and itemDetailsHStackLayout, which
            // are used below.
            InitializeComponent();

            #region Product Image And Name Section Click Listeners Settings
            // One recognizer is shared by both views, so a tap on either one runs the same
            // handler.
            var imageClickGestureRecognizer = new TapGestureRecognizer();
            imageClickGestureRecognizer.Tapped += ImageClickGestureRecognizer_Tapped;
            itemImage.GestureRecognizers.Add(imageClickGestureRecognizer);
            itemDetailsHStackLayout.GestureRecognizers.Add(imageClickGestureRecognizer);
            #endregion

        }
        #endregion

        #region Event Listeners
        private void ImageClickGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Only a LineItemViewModel that is not a package parent, and whose command can
            // execute, reacts. Any other tap is ignored.
            if (BindingContext is LineItemViewModel lineItemViewModel
                && !lineItemViewModel.IsPackageParent && lineItemViewModel.SelectItemCommand.CanExecute(lineItemViewModel))
            {
                lineItemViewModel.SelectItemCommand.Execute(lineItemViewModel);
                return;
            }
        }
        #endregion
    }
}
