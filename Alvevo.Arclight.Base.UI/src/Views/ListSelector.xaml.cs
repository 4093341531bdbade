/*
 * A Xamarin.Forms grid control that holds an item, a product, unit-of-measure conversion options
 * and the current selected value as bindable properties. When tapped, it packs these into a
 * UomSelectionPopupParameter and passes that to a bound command. SelectedValue is two-way, so a
 * value written to it can reach the bound source. The other inputs flow one way from the binding
 * context. A tap does nothing unless the command is set.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListSelector : Grid
    {
        public ListSelector()
        {
            // Loads the compiled XAML layout. It must run before any child element defined there
            // is used.
            InitializeComponent();
        }

        /// <summary>
        /// TwoWay lets a change made on the control propagate back to the bound source, not just
        /// from source to control.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(
            nameof(SelectedValue),
            typeof(string),
            typeof(ListSelector),
            default(string),
            BindingMode.TwoWay);

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }


        /// <summary>
        /// Typed as object, so any bound value is accepted and handed to the popup parameter
        /// unchanged.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(
            nameof(Item),
            typeof(object),
            typeof(ListSelector),
            default(object),
            BindingMode.OneWay);

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public static readonly BindableProperty ProductProperty = BindableProperty.Create(
            nameof(Product),
            typeof(WpProduct),
            typeof(ListSelector),
            default(WpProduct),
            BindingMode.OneWay);

        public WpProduct Product
        {
            get { return (WpProduct)GetValue(ProductProperty); }
            set { SetValue(ProductProperty, value); }
        }

        /// <summary>
        /// The popup parameter receives this same collection reference, so changes made through it
        /// affect the bound collection.
        /// </summary>
        public static readonly BindableProperty UomConversionItemsProperty = BindableProperty.Create(
            nameof(UomConversionItems),
            typeof(ObservableCollection<UomConversionItem>),
            typeof(ListSelector),
            default(ObservableCollection<UomConversionItem>),
            BindingMode.OneWay);

        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get { return (ObservableCollection<UomConversionItem>)GetValue(UomConversionItemsProperty); }
            set { SetValue(UomConversionItemsProperty, value); }
        }

        public static readonly BindableProperty IsSecondaryUomSelectionProperty = BindableProperty.Create(
            nameof(IsSecondaryUomSelection),
            typeof(bool),
            typeof(ListSelector),
            null,
            BindingMode.OneWay);

        public bool IsSecondaryUomSelection
        {
            get { return (bool)GetValue(IsSecondaryUomSelectionProperty); }
            set { SetValue(IsSecondaryUomSelectionProperty, value); }
        }


        /// <summary>
        /// OneTime means the binding reads the command once; replacing it on the source later does
        /// not update the control.
        /// </summary>
        public static readonly BindableProperty SelectAttributeOptionPopupCommandProperty = BindableProperty.Create(
            nameof(SelectAttributeOptionPopupCommand),
            typeof(ICommand),
            typeof(ListSelector),
            null,
            BindingMode.OneTime);

        public ICommand SelectAttributeOptionPopupCommand
        {
            get { return (ICommand)GetValue(SelectAttributeOptionPopupCommandProperty); }
            set { SetValue(SelectAttributeOptionPopupCommandProperty, value); }
        }

        /// <summary>
        /// Reads all properties at tap time, so the parameter reflects the values bound at that
        /// moment.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Without a bound command the tap is ignored rather than building an unused parameter.
            if (SelectAttributeOptionPopupCommand is null)
            {
                return;
            }
            var uomSelectionPopupParameter = new UomSelectionPopupParameter
            {
                Item = this.Item,
                Product = this.Product,
                UomConversionItems = this.UomConversionItems,
                SelectedAttributeOption = this.SelectedValue,
                IsSecondaryUomSelection = this.IsSecondaryUomSelection

            };
            SelectAttributeOptionPopupCommand.Execute(uomSelectionPopupParameter);
        }
    }
}
