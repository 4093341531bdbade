/*
 * Exposes a quantity text and three commands as bindable properties, so a containing page or view
 * model can supply them through data bindings. None of the properties registers change, validation
 * or coercion callbacks. Values are simply stored and then read by whatever inside the view binds
 * to them.
 */
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.UI.ViewModels;
using Syncfusion.XForms.BadgeView;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTransferItemView : ContentView
    {
        public string CartLineItemQuantity { get => (string)GetValue(CartLineItemQuantityProperty); set => SetValue(CartLineItemQuantityProperty, value); }

        /// <summary>
        /// The default binding mode is TwoWay, so a change made inside the view, such as edited
        /// quantity text, is written back to the bound source unless a binding sets its own mode.
        /// The value is kept as a string, so any numeric parsing happens elsewhere.
        /// </summary>
        public static readonly BindableProperty CartLineItemQuantityProperty =
            BindableProperty.Create(nameof(CartLineItemQuantity), typeof(string), typeof(DocumentTransferItemView), defaultBindingMode: BindingMode.TwoWay);

        public ICommand DismissCommand { get => (ICommand)GetValue(DismissCommandProperty); set => SetValue(DismissCommandProperty, value); }

        /// <summary>
        /// The explicit null arguments are the same as the defaults of Create. With OneWay, the
        /// command flows only from the source to the view, and it stays null until something binds
        /// or assigns it.
        /// </summary>
        public static readonly BindableProperty DismissCommandProperty =
            BindableProperty.Create(nameof(DismissCommand), typeof(ICommand), typeof(DocumentTransferItemView), propertyChanged: null, propertyChanging: null, defaultValue: null, validateValue: null, coerceValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

        public ICommand GoToCartCommand { get => (ICommand)GetValue(GoToCartCommandProperty); set => SetValue(GoToCartCommandProperty, value); }

        public static readonly BindableProperty GoToCartCommandProperty =
            BindableProperty.Create(nameof(GoToCartCommand), typeof(ICommand), typeof(DocumentTransferItemView), propertyChanged: null, propertyChanging: null, defaultValue: null, validateValue: null, coerceValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

        public ICommand FillInRemainingForTransferCommand{
            get => (ICommand)GetValue(FillInRemainingForTransferCommandProperty);
            set => SetValue(FillInRemainingForTransferCommandProperty, value);
        }

        public static readonly BindableProperty FillInRemainingForTransferCommandProperty =
            BindableProperty.Create(nameof(FillInRemainingForTransferCommand), typeof(ICommand), typeof(DocumentTransferItemView), propertyChanged: null, propertyChanging: null, defaultValue: null, validateValue: null, coerceValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

        public DocumentTransferItemView()
        {
            // This builds the view's XAML-declared content. Named elements are usable only after
            // this call.
            InitializeComponent();
        }
    }
}
