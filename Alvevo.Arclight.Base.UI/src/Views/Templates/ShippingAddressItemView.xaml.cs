/*
 * Stack layout that exposes an edit command and an edit flag as one-way bindable properties, so a
 * containing page can bind both from its view model.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingAddressItemView : StackLayout
    {

        /// <summary>
        /// No default value is given, so the command reads null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty EditCommandProperty =
            BindableProperty.Create(propertyName: "EditCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ShippingAddressItemView),
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// No default value is given, so the flag reads false until it is set or bound.
        /// </summary>
        public static readonly BindableProperty AllowedToEditProperty =
        BindableProperty.Create(propertyName: "AllowedToEdit",
            returnType: typeof(bool),
            declaringType: typeof(ShippingAddressItemView),
            defaultBindingMode: BindingMode.OneWay);


        public ShippingAddressItemView()
        {
            // Builds the children declared in the compiled XAML, so members defined there exist
            // only after this call.
            InitializeComponent();
        }

        public ICommand EditCommand
        {
            get => (ICommand)GetValue(EditCommandProperty);
            // Setting through SetValue lets bindings and property-change notifications see the new
            // value.
            set => SetValue(EditCommandProperty, value);
        }

        public bool AllowedToEdit
        {
            get => (bool)GetValue(AllowedToEditProperty);
            set => SetValue(AllowedToEditProperty, value);
        }
    }
}
