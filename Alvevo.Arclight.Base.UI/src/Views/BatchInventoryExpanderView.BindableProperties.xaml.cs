/*
 * Declares two bindable properties for a grid view, a collection of product variation inventory
 * items and a flag for showing exact stock quantities, both bound two-way by default. The
 * constructor loads the XAML content and then hands each child this view as its binding context,
 * so the child bindings read these two properties.
 */
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Components.FlowListView;
using Alvevo.Arclight.Base.UI.Utilities;
using Alvevo.Arclight.Base.UI.ViewModelsGen;
using Alvevo.SharedLibrary.Utilities;
using System.Collections.ObjectModel;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class BatchInventoryExpanderView : Grid
    {
        /// <summary>
        /// The default collection is created once, when the property is registered, so every
        /// instance that never sets Inventories reads that same collection.
        /// </summary>
        public static readonly BindableProperty InventoriesProperty =
           BindableProperty.Create(nameof(Inventories), typeof(ObservableCollection<ProductVariationInventoryItemViewModel>), typeof(BatchInventoryExpanderView), new ObservableCollection<ProductVariationInventoryItemViewModel>(), BindingMode.TwoWay);      

        /// <summary>
        /// Defaults to true, so exact quantities show unless a binding or caller sets false.
        /// </summary>
        public static readonly BindableProperty ShowExactStockQuantityProperty =
          BindableProperty.Create(nameof(ShowExactStockQuantity), typeof(bool), typeof(BatchInventoryExpanderView), true, BindingMode.TwoWay);

        public BatchInventoryExpanderView()
        {
            // Must run before the loop, since the XAML loading is what fills Children; otherwise
            // the loop finds nothing to rebind.
            InitializeComponent();
            // The XAML bindings resolve against this view's own properties, so the children get
            // this view as their context. A binding set on this view without an explicit Source
            // still resolves against the parent's context.
            foreach (var child in Children)
                child.BindingContext = this;
        }

        public ObservableCollection<ProductVariationInventoryItemViewModel> Inventories
        {
            get { return (ObservableCollection<ProductVariationInventoryItemViewModel>)GetValue(InventoriesProperty); }
            set { SetValue(InventoriesProperty, value); }
        }

        public bool ShowExactStockQuantity
        {
            get { return (bool)GetValue(ShowExactStockQuantityProperty); }
            set { SetValue(ShowExactStockQuantityProperty, value); }
        }
    }
}
