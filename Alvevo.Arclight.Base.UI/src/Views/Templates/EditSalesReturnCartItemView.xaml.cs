/*
 * A XAML-compiled content view that holds one view model and four commands as bindable values, so
 * a hosting page or template can supply them through data binding. Each property only reads or
 * writes its value through GetValue and SetValue, with no local field behind it.
 */
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSalesReturnCartItemView : ContentView, IPriceEditorConsumer
    {
        public EditSalesReturnCartItemView()
        {
            // Builds the visual tree from the compiled XAML, so it must run before any XAML-named
            // element is used.
            InitializeComponent();
        }

        public EditSalesReturnCartItemViewModel EditSalesReturnCartItemViewModel
        {
            // The cast throws InvalidCastException if a value of another type was stored, but
            // passes a null through.
            get { return ((EditSalesReturnCartItemViewModel)GetValue(EditSalesReturnCartItemViewModelProperty)); }
            set { SetValue(EditSalesReturnCartItemViewModelProperty, value); }
        }

        public ICommand SelectItemCommand
        {
            // Only returns the bound command; executing it is left to whatever binds it.
            get { return (ICommand)GetValue(SelectItemCommandProperty); }
            set { SetValue(SelectItemCommandProperty, value); }
        }

        public ICommand ConfirmCommand
        {
            get { return (ICommand)GetValue(ConfirmCommandProperty); }
            set { SetValue(ConfirmCommandProperty, value); }
        }

        public ICommand ToggleEditSalesReturnMainViewBottomPopupCommand
        {
            get { return (ICommand)GetValue(ToggleEditSalesReturnMainViewBottomPopupCommandProperty); }
            set { SetValue(ToggleEditSalesReturnMainViewBottomPopupCommandProperty, value); }
        }

        public ICommand EditUnitPriceCommand
        {
            get { return (ICommand)GetValue(EditUnitPriceCommandProperty); }
            set { SetValue(EditUnitPriceCommandProperty, value); }
        }

    }
}
