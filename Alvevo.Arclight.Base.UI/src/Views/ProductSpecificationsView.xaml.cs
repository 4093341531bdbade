/*
 * Holds a product, its specification pairs, unit-of-measure choices, a selected unit and two
 * commands as bindable properties, so a XAML layout can bind to them. The view has no logic of its
 * own beyond storing and returning these values. Each CLR property reads and writes through
 * GetValue and SetValue, so bindings and change notifications see every assignment. The selected
 * unit flows both ways by default, while the list of unit choices flows only from the source to
 * the view.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class ProductSpecificationsView : StackLayout
    {
        /// <summary>
        /// The default is null, so Product stays null until it is bound or set.
        /// </summary>
        public static readonly BindableProperty ProductProperty =
            BindableProperty.Create(nameof(Product), typeof(WpProduct), typeof(ProductSpecificationsView), null);

        public static readonly BindableProperty SpecificationDetailsProperty =
            BindableProperty.Create(nameof(SpecificationDetails), typeof(ObservableCollection<Tuple<string, string>>),
                typeof(ProductSpecificationsView),
                new ObservableCollection<Tuple<string, string>>());

        public WpProduct Product
        {
            set { SetValue(ProductProperty, value); }
            get { return (WpProduct)this.GetValue(ProductProperty); }
        }

        public ObservableCollection<Tuple<string, string>> SpecificationDetails
        {
            set { SetValue(SpecificationDetailsProperty, value); }
            get
            {
                return (ObservableCollection<Tuple<string, string>>)this.GetValue(SpecificationDetailsProperty);
            }
        }

        /// <summary>
        /// With OneWay as the default mode, changes made to this property on the view are not
        /// pushed back to the bound source.
        /// </summary>
        public static readonly BindableProperty UomConversionItemsProperty =
            BindableProperty.Create(nameof(UomConversionItems), typeof(ObservableCollection<string>),
                typeof(ProductSpecificationsView),
                null,
                BindingMode.OneWay);

        public ObservableCollection<string> UomConversionItems
        {
            set { SetValue(UomConversionItemsProperty, value); }
            get
            {
                return (ObservableCollection<string>)this.GetValue(UomConversionItemsProperty);
            }
        }

        /// <summary>
        /// With TwoWay as the default mode, a binding that gives no explicit mode writes the view's
        /// selection back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedUomProperty =
            BindableProperty.Create(nameof(SelectedUom), typeof(string),
                typeof(ProductSpecificationsView),
                null,
                BindingMode.TwoWay);

        public string SelectedUom
        {
            set { SetValue(SelectedUomProperty, value); }
            get { return (string)this.GetValue(SelectedUomProperty); }
        }        

        /// <summary>
        /// No default command is given, so CancelCommand is null until it is bound or set.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(
            nameof(CancelCommand),
            typeof(ICommand),
            typeof(ProductSpecificationsView),
            null);

        public ICommand CancelCommand
        {
            set { SetValue(CancelCommandProperty, value); }
            get { return (ICommand)GetValue(CancelCommandProperty); }
        }

        public static readonly BindableProperty SelectUomCommandProperty = BindableProperty.Create(
            nameof(SelectUomCommand),
            typeof(ICommand),
            typeof(UOMConversionRateView),
            null);

        public ICommand SelectUomCommand
        {
            set { SetValue(SelectUomCommandProperty, value); }
            get { return (ICommand)GetValue(SelectUomCommandProperty); }
        }

        /// <summary>
        /// InitializeComponent loads the XAML part of this partial class; without it, none of the
        /// controls and bindings declared there exist.
        /// </summary>
        public ProductSpecificationsView()
        {
            InitializeComponent();
        }
    }
}
