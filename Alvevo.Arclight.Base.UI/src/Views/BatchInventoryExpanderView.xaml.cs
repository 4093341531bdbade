/*
 * Holds the inventory rows and display options for a grid that shows batch inventory. The
 * inventory collection and the exact-stock flag are stored as bindable values, while the
 * expand-all state is a plain field that raises change notification. A tap handler runs the shared
 * expand or collapse routine.
 */
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.ListView.XForms;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class BatchInventoryExpanderView : Grid
    {

        /// <summary>
        /// The getter casts the stored value, so anything bound here must be this collection type
        /// or null.
        /// </summary>
        public ObservableCollection<ProductVariationInventoryItemViewModel> Inventories
        {
            set
            {
                SetValue(InventoriesProperty, value);
            }
            get
            {
                return (ObservableCollection<ProductVariationInventoryItemViewModel>)GetValue(InventoriesProperty);
            }
        }

        public bool ShowExactStockQuantity
        {
            set
            {
                SetValue(ShowExactStockQuantityProperty, value);
            }
            get
            {
                return (bool)GetValue(ShowExactStockQuantityProperty);
            }
        }

        private bool _isAllExpanded;
        /// <summary>
        /// Unlike the two properties above, this is a plain backing field; OnPropertyChanged lets
        /// bindings on it refresh.
        /// </summary>
        public bool IsAllExpanded
        {
            set
            {
                _isAllExpanded = value;
                OnPropertyChanged(nameof(IsAllExpanded));
            }
            get
            {
                return _isAllExpanded;
            }
        }

        public BatchInventoryExpanderView()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the view starts in the expanded state.
            IsAllExpanded = true;
        }

        /// <summary>
        /// Both expanding and collapsing go through ExpanderExpandCollapseAll.
        /// </summary>
        private void ExpandCollpaseAll_Tapped(object sender, System.EventArgs e)
        {
            ExpanderExpandCollapseAll();
        }
    }
}
