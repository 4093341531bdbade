/*
 * Exposes the inputs of a product-centric history view as bindable properties, so a parent page
 * can bind a list of line items, a title, search text and commands for tapping, cancelling,
 * searching and clearing a search. Each public property is a thin wrapper over GetValue and
 * SetValue on its static BindableProperty, which holds the value, the default and the binding
 * mode. The constructor only loads the view's XAML.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCentricView : ContentView
    {
        /// <summary>
        /// Reading and writing through GetValue and SetValue keeps bindings, styles and change
        /// notification in step with code that sets the property directly.
        /// </summary>
        public ObservableCollection<LineItemViewModel> LineItems { get => (ObservableCollection<LineItemViewModel>)GetValue(LineItemsProperty); set => SetValue(LineItemsProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ICommand CancelCommand { get => (ICommand)GetValue(CancelCommandProperty); set => SetValue(CancelCommandProperty, value); }
        public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value); }
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public ICommand ClearSearchCommand { get => (ICommand)GetValue(ClearSearchCommandProperty); set => SetValue(ClearSearchCommandProperty, value); }

        /// <summary>
        /// The default collection is created once with this static field, so every view that never
        /// sets LineItems reads that same instance.
        /// </summary>
        public static readonly BindableProperty LineItemsProperty = BindableProperty.Create(nameof(LineItems), typeof(ObservableCollection<LineItemViewModel>), typeof(ProductCentricView), new ObservableCollection<LineItemViewModel>(), BindingMode.TwoWay);
        /// <summary>
        /// Each property registers BindingMode.TwoWay as its default, so a value set on the view is
        /// written back to the bound source unless the binding names another mode.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ProductCentricView), null, BindingMode.TwoWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ProductCentricView), null, BindingMode.TwoWay);
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(ProductCentricView), null, BindingMode.TwoWay);
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(ProductCentricView), null, BindingMode.TwoWay);
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(ProductCentricView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ClearSearchCommandProperty = BindableProperty.Create(nameof(ClearSearchCommand), typeof(ICommand), typeof(ProductCentricView), null, BindingMode.TwoWay);

        public ProductCentricView()
        {
            InitializeComponent();
        }
    }
}
