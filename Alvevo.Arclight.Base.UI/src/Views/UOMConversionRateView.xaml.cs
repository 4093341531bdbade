/*
 * Shows a bindable list of UOM conversion items and reports which one the user taps. Consumers
 * bind UomConversionItems and SelectUomCommand, and the tap handler turns the tapped element's
 * binding context into its item and passes that item's UnitOfMeasure to the command.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class UOMConversionRateView : StackLayout
    {
        /// <summary>
        /// The default value is an empty collection, so the property reads non-null before anything
        /// is bound.
        /// </summary>
        public static readonly BindableProperty UomConversionItemsProperty
            = BindableProperty.Create("UomConversionItems",
                                      typeof(ObservableCollection<UomConversionItem>),
                                      typeof(UOMConversionRateView),
                                      Activator.CreateInstance<ObservableCollection<UomConversionItem>>());


        /// <summary>
        /// There is no default value, so this stays null until a command is bound.
        /// </summary>
        public static readonly BindableProperty SelectUomCommandProperty
                    = BindableProperty.Create("SelectUomCommand", typeof(ICommand), typeof(UOMConversionRateView));
        
        public UOMConversionRateView()
        {
            InitializeComponent();

        }

        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get { return (ObservableCollection<UomConversionItem>)GetValue(UomConversionItemsProperty); }
            set { SetValue(UomConversionItemsProperty, value); }
        }

        public ICommand SelectUomCommand
        {
            get { return (ICommand)GetValue(SelectUomCommandProperty); }
            set { SetValue(SelectUomCommandProperty, value); }
        }

        private void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The tapped element's binding context is read as the item it displays.
            UomConversionItem tapped = (sender as BindableObject)?.BindingContext as UomConversionItem;
            // When no command is bound, the tap does nothing. The command receives only the unit
            // of measure, not the whole item.
            SelectUomCommand?.Execute(tapped.UnitOfMeasure);
        }
    }
}
