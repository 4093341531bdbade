/*
 * Backs one row in a raw-material popup that lists either stock locations or batches for the raw
 * material being edited under a finished-good item. Tapping a row runs
 * SelectRawMaterialMetaCommand. In location view it stores the row's location in a static shared
 * by every instance. It then either commits the empty batch straight away when batching is off, or
 * builds batch rows from the product's inventory at that location and switches the parent popup to
 * batch view. In batch view it writes the stored location, the chosen batch and the row's stock
 * onto the parent's edited raw material and saves them through the current manufacture view model.
 * A location step must therefore run before a batch choice reads the static.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class LocationBatchItemViewModel : BaseItemViewModel
    {
        private readonly IProductIntegrityService _productIntegrityService;
        private readonly ISettingsService _settings;

        public LocationBatchItemViewModel(IFinishGoodItemViewModel parent,
            IRawMaterialMeta source, WpProduct product, string name, string code,
            decimal stock, string uom, bool isArrowVisible, PopupType popupType)
        {
            // Services are resolved from the MvvmCross container rather than passed in, so every
            // row, including the batch rows built in GetBatchOptionList, fetches its own.
            _productIntegrityService = Mvx.IoCProvider.Resolve<IProductIntegrityService>();
            _settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            Parent = parent;
            Source = source;
            Product = product;
            Name = name;
            Code = code;
            Stock = stock;
            Uom = uom;
            // Id is read from source, so a null source throws here.
            Id = source.Id;
            IsArrowVisible = isArrowVisible;
            PopupType = popupType;
        }

        public IRawMaterialMeta Source { get; }
        protected WpProduct Product { get; }
        /// <summary>
        /// Static, so the location picked on a location row is still readable by the new batch rows
        /// created afterwards; it holds the last location picked on any row.
        /// </summary>
        private static IRawMaterialMeta SelectedRawMaterialLocation { get; set; }
        private static IRawMaterialMeta SelectedRawMaterialBatch { get; set; }
        private IFinishGoodItemViewModel Parent { get; }
        public string Name { get; }
        public string Code { get; }

        protected decimal Stock { get; }
        public string StockInformation
        {
            get
            {
                // Trim drops the trailing space when Uom is empty or null.
                var stockDisplay = $"{StockText} {Uom}".Trim();

                // The checks run in order: batch view shows quantity and unit only; location view
                // shows the NoStock text at zero or below, or quantity, unit and InStock text when
                // positive.
                if (PopupType == PopupType.BatchView)
                {
                    return stockDisplay;
                }

                if (IsRed)
                {
                    return AppResource.NoStock;
                }

                if (IsGreen)
                {
                    return $"{stockDisplay} {AppResource.InStock}";
                }

                stockDisplay = string.Empty;
                return stockDisplay;
            }
        }

        private string StockText => StockQuantityItemViewModel.ToTwoDecimalString(Stock);
        public bool IsGreen => Stock > 0;
        public bool IsRed => Stock <= 0;
        public string Uom { get; }
        public int Id { get; }
        public bool IsArrowVisible { get; }
        private PopupType PopupType { get; }
        public bool IsDisplayingLocation => PopupType == PopupType.LocationsView;
        public bool IsDisplayingBatch => PopupType == PopupType.BatchView;

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public Command SelectRawMaterialMetaCommand => new Command(OnSelectRawMaterialMeta);

        /// <summary>
        /// Any exception is passed to PrintingService.PrintDebugInfo and not rethrown. UpdateUi on
        /// the parent runs after either case and also for any other popup type.
        /// </summary>
        private void OnSelectRawMaterialMeta(object obj)
        {
            try
            {
                switch (PopupType)
                {
                    case PopupType.LocationsView:
                        OnSelectingRawMaterialLocation();
                        break;

                    case PopupType.BatchView:
                        OnSelectingRawMaterialBatch(Source);
                        break;
                }

                Parent.UpdateUi();
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }

        private bool OnSelectingRawMaterialBatch(IRawMaterialMeta selectedBatch)
        {
            // Falls back to the static current finished-good item when this row has no parent. It
            // returns false, with nothing written, if neither exists or nothing is being edited.
            var parentModel = Parent ?? FinishGoodItemViewModel.CurrentFinishGoodItem;

            if (parentModel == null)
            {
                return false;
            }

            var model = parentModel.EditedRawMaterial;

            if (model == null)
            {
                return false;
            }

            SelectedRawMaterialBatch = selectedBatch;
            // Location comes from the static set in OnSelectingRawMaterialLocation, not from this
            // row, because batch rows carry only the batch.
            model.Location = SelectedRawMaterialLocation;
            model.LocationBatch = SelectedRawMaterialBatch;
            // AvailableStock is this row's Stock: the batch quantity, the summed total for the
            // empty option, or the location stock when batching is off.
            model.AvailableStock = Stock;
            return ManufactureViewModel.CurrentManufactureViewModel.SaveRawMaterialLocationAndBatchOnCurrentPage(SelectedRawMaterialLocation, SelectedRawMaterialBatch);
        }


        private bool OnSelectingRawMaterialLocation()
        {
            // Set first because both branches below end in OnSelectingRawMaterialBatch, which
            // reads it.
            SelectedRawMaterialLocation = Source;

            // With batching disabled in cloud stock settings, no batch popup is shown; the empty
            // batch is committed with this location row's stock.
            if (!_settings.CloudSettings.SettingsStock.EnableBatching)
            {
                var batch = ConstantValues.EmptyBatch;
                return OnSelectingRawMaterialBatch(batch);
            }

            var model = Parent ?? FinishGoodItemViewModel.CurrentFinishGoodItem;

            // The search text is reset before the popup switches to batch view.
            model.RawMaterialMetaSearchText = string.Empty;
            // true puts the empty option first in the list.
            var batchOptionList = GetBatchOptionList(true);

            ManufactureViewModel.CurrentManufactureViewModel.DisplayBatchListInCurrentPage(batchOptionList);
            model.RawMaterialPopupType = PopupType.BatchView;
            return model.UpdateUi();
        }


        /// <summary>
        /// Looks up the product variation matching the unit, first under the "uom" key, then under
        /// "variations". It then reads the inventory at the branch given by this row's Source. With
        /// no variation or no inventory, the list holds only the empty option, with stock 0, or is
        /// empty when isIncludingSelectNone is false. Example: inventories of 5 in batch A, 3 in
        /// batch B and 2 with no batch number give an empty option with 10, then rows A with 5 and
        /// B with 3.
        /// </summary>
        private ObservableCollection<LocationBatchItemViewModel> GetBatchOptionList(bool isIncludingSelectNone)
        {
            var product = Product;
            var selectedUom = Uom;
            var batchList = new ObservableCollection<LocationBatchItemViewModel>();
            var selectedVariation = _productIntegrityService
                .GetSelectedVariation(product, "uom", selectedUom);

            selectedVariation ??= _productIntegrityService
                .GetSelectedVariation(product, "variations", selectedUom);

            if (selectedVariation == null)
            {
                if (isIncludingSelectNone)
                {
                    LocationBatchItemViewModel defaultBatch = CreateEmptyBatchOption(0);
                    batchList.Add(defaultBatch);
                }

                return batchList;
            }


            var source = Source;

            // A null inventory list is treated as empty.
            var inventories = selectedVariation
                .GetInventoryListByBranch(source) ?? new List<WpProductInventory>();


            if (inventories.Count <= 0)
            {
                if (isIncludingSelectNone)
                {
                    LocationBatchItemViewModel defaultBatch = CreateEmptyBatchOption(0);
                    batchList.Add(defaultBatch);
                }

                return batchList;
            }

            if (isIncludingSelectNone)
            {
                // The empty option's stock is the total across all inventory lines at the
                // location, including lines with no batch number.
                var total = inventories.Sum(i => i.StockQuantity);
                LocationBatchItemViewModel defaultBatch = CreateEmptyBatchOption(total);
                batchList.Add(defaultBatch);
            }


            // Only lines with a batch number become rows; repeated batch numbers give separate
            // rows.
            var inventoriesWithBatchCode = inventories.Where(i => !string.IsNullOrEmpty(i.BatchNumber)).ToList();

            if (inventoriesWithBatchCode.Count <= 0)
            {
                return batchList;
            }

            foreach (var inventory in inventoriesWithBatchCode)
            {
                var code = inventory.BatchNumber;
                var name = inventory.BatchNumber;
                var stock = inventory.StockQuantity;
                // The batch number serves as both name and code of the WpBatch that becomes the
                // new row's Source.
                var batchItem = new WpBatch
                { Name = name, Code = code };


                // New rows keep this row's parent, product and unit, hide the arrow and use
                // BatchView, so tapping them goes to OnSelectingRawMaterialBatch.
                var vm = new LocationBatchItemViewModel(Parent, batchItem, product, name, code, stock, selectedUom,
                    false, PopupType.BatchView);

                batchList.Add(vm);
            }

            return batchList;
        }


        /// <summary>
        /// Builds the row for ConstantValues.EmptyBatch, labelled with the default batch code,
        /// carrying the given stock.
        /// </summary>
        internal LocationBatchItemViewModel CreateEmptyBatchOption(decimal stock)
        {
            WpBatch defaultBatch = ConstantValues.EmptyBatch;
            var batchCode = ConstantValues.DefaultBatchCode;

            return new LocationBatchItemViewModel(Parent, defaultBatch,
                Product, batchCode, batchCode, stock, Uom, false, PopupType.BatchView);
        }
    }
}
