/*
 * Defines a Xamarin.Forms content view that exposes a quantity string and three commands as
 * bindable properties. When the quantity changes, it is parsed as an integer and written to the
 * ButtonShoppingCart element's Value. Unparsable text writes 0. The commands are only stored, for
 * the view's bindings to use.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTransferItemView : ContentView
    {
        #region Bindable Properties

        public static readonly BindableProperty CartLineItemQuantityProperty =
            BindableProperty.Create(
                nameof(CartLineItemQuantity),
                typeof(string),
                typeof(DocumentTransferItemView),
                defaultValue: string.Empty,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The callback is static and shared by every instance, so it casts the sender
                    // to reach the view whose property changed.
                    var documentTransferItemView = (DocumentTransferItemView)bindable;
                    var quantity = (string)newValue;

                    // Trace: "12" sets Value to 12 and "-3" sets -3, while null, "abc" or
                    // "99999999999" (beyond int range) fail to parse.
                    if (int.TryParse(quantity, out var useQuantity))
                    {
                        documentTransferItemView.ButtonShoppingCart.Value = useQuantity;
                        return;
                    }

                    // Failed parses reset the counter to 0 rather than leaving the previous number
                    // shown.
                    documentTransferItemView.ButtonShoppingCart.Value = 0;
                });

        /// <summary>
        /// No default value is given, so this command stays null until a binding or caller assigns
        /// one; the same holds for the two commands below.
        /// </summary>
        public static readonly BindableProperty DismissCommandProperty =
            BindableProperty.Create(
                nameof(DismissCommand),
                typeof(System.Windows.Input.ICommand),
                typeof(DocumentTransferItemView));

        public static readonly BindableProperty GoToCartCommandProperty =
            BindableProperty.Create(
                nameof(GoToCartCommand),
                typeof(System.Windows.Input.ICommand),
                typeof(DocumentTransferItemView));

        public static readonly BindableProperty FillInRemainingForTransferCommandProperty =
            BindableProperty.Create(
                nameof(FillInRemainingForTransferCommand),
                typeof(System.Windows.Input.ICommand),
                typeof(DocumentTransferItemView));

        #endregion

        #region Properties

        /// <summary>
        /// The setter goes through SetValue, so the change callback above runs just as it would for
        /// a binding.
        /// </summary>
        public string CartLineItemQuantity
        {
            get => (string)GetValue(CartLineItemQuantityProperty);
            set => SetValue(CartLineItemQuantityProperty, value);
        }

        public System.Windows.Input.ICommand DismissCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(DismissCommandProperty);
            set => SetValue(DismissCommandProperty, value);
        }

        public System.Windows.Input.ICommand GoToCartCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(GoToCartCommandProperty);
            set => SetValue(GoToCartCommandProperty, value);
        }

        public System.Windows.Input.ICommand FillInRemainingForTransferCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(FillInRemainingForTransferCommandProperty);
            set => SetValue(FillInRemainingForTransferCommandProperty, value);
        }

        #endregion
    }
}
