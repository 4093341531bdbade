/*
 * Describes the stock of one product variation at one branch: a branch name, a stock quantity and
 * a list of inventory batches. IsInStock and HasBatches are derived from the last two. The
 * constructor assigns through the setters, and each setter raises the derived flag it affects
 * before its own name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ProductVariationInventoryItemViewModel : BaseItemViewModel
    {
        private string _branchName;
        private decimal _stockQuantity;
        private IList<InventoryBatchItemViewModel> _batches = new List<InventoryBatchItemViewModel>();

        public ProductVariationInventoryItemViewModel(string branchName,decimal stockQuantity, IList<InventoryBatchItemViewModel> batches)
        {
            BranchName = branchName;
            StockQuantity = stockQuantity;
            Batches = batches;
        }

        public string BranchName
        {
            get => _branchName;
            set
            {
                if (string.Equals(_branchName, value, StringComparison.Ordinal)) return;
                _branchName = value;
                RaisePropertyChanged(nameof(BranchName));
            }
        }

        public decimal StockQuantity
        {
            get => _stockQuantity;
            set
            {
                // decimal.Equals compares numeric value, so 5.0 and 5.00 count as equal and raise
                // nothing.
                if (decimal.Equals(_stockQuantity, value)) return;
                _stockQuantity = value;
                RaisePropertyChanged(nameof(IsInStock));
                RaisePropertyChanged(nameof(StockQuantity));
            }
        }

        public IList<InventoryBatchItemViewModel> Batches
        {
            get => _batches;
            set
            {
                // Equals(object, object) defers to the list's own Equals, which for List<T> is
                // reference identity. Adding or removing batches in the current list therefore
                // raises neither Batches nor HasBatches; only assigning a different instance does.
                if (Equals(Batches, value)) return;
                _batches = value;
                RaisePropertyChanged(nameof(HasBatches));
                RaisePropertyChanged(nameof(Batches));
            }
        }

        public bool IsInStock => StockQuantity > 0;
        /// <summary>
        /// Enumerable.Any throws on null, so Batches must not be null when this is read.
        /// </summary>
        public bool HasBatches => Batches.Any();
    }
}
