/*
 * Collects trip documents by barcode scan or typed number and returns them to the screen that
 * opened it. A scan only fills DocumentNumber. AddDocumentCommand then resolves that number to an
 * order, checking the local order repository first and falling back to a cached API fetch, and
 * appends the result to OrderList. ConfirmCommand closes the screen with OrderList as the result
 * once at least one document is listed.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using ZXing;
using ZXing.Mobile;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class TripDocumentScanningViewModel : BaseViewModel<TripItemViewModel, IList<TripDocumentItemViewModel>>
    {
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IOrderRepository _orderRepository;
        private readonly ITripService _tripService;
        private readonly ITripRepository _tripRepository;

        private string _documentNumber;

        /// <summary>
        /// Starts empty so that CanConfirm and the add and remove calls work before any list is
        /// assigned.
        /// </summary>
        private ObservableCollection<TripDocumentItemViewModel> _orderList =
            new ObservableCollection<TripDocumentItemViewModel>();

        public TripDocumentScanningViewModel(IBarcodeScannerService barcodeScanner, IOrderRepository orderRepository,
            ITripService tripService, ITripRepository tripRepository)
        {
            this._barcodeScanner = barcodeScanner;
            this._orderRepository = orderRepository;
            this._tripService = tripService;
            this._tripRepository = tripRepository;
        }

        public ObservableCollection<TripDocumentItemViewModel> OrderList
        {
            get => _orderList;
            set
            {
                if (Equals(OrderList, value))
                {
                    return;
                }

                _orderList = value;

                // The command properties build a new instance on every read, so raising their
                // names makes bindings fetch fresh commands. CanConfirm is raised because the new
                // list may differ in emptiness.
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => DeleteDocumentCommand);
                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => OrderList);
            }
        }

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public override string Title => AppResource.ScanProduct;

        public string PersonName => InitialParameter.PersonName;

        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                if (string.Equals(_documentNumber, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _documentNumber = value;

                // AddDocumentCommand is raised so the bound control reads a new Command whose
                // CanExecute reflects CanAddDocument for the new number. For example, clearing the
                // field to an empty string disables adding.
                RaisePropertyChanged(() => CanAddDocument);
                RaisePropertyChanged(() => AddDocumentCommand);
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        public MobileBarcodeScanningOptions AdjustableScanningOptions
        {
            get { return _barcodeScanner.GetAdjustableScanningOptions(); }
        }

        public ICommand OnBarcodeScannedCommand
        {
            get { return new Command<Result>(result => OnBarcodeScanned(result)); }
        }

        public ICommand ConfirmCommand
        {
            get { return new Command(Confirm); }
        }

        public ICommand AddDocumentCommand
        {
            get { return new Command(AddDocument, () => CanAddDocument); }
        }

        public ICommand DeleteDocumentCommand
        {
            get { return new Command<TripDocumentItemViewModel>(item => DeleteDocument(item)); }
        }

        /// <summary>
        /// CanConfirm is not recalculated on its own when OrderList's contents change, which is why
        /// AddDocument and DeleteDocument raise it themselves.
        /// </summary>
        public bool CanConfirm => OrderList.Any();

        public bool CanAddDocument => !DocumentNumber.IsNullOrEmpty();

        private void OnBarcodeScanned(Result result)
        {
            // A missing result or missing text leaves the current number untouched. An empty text
            // is still assigned, which makes CanAddDocument false.
            if (result?.Text is null)
            {
                return;
            }

            DocumentNumber = result.Text;
        }

        /// <summary>
        /// Returns null when neither the local lookup nor the API fetch yields an order. Otherwise
        /// only the first matching order becomes the item.
        /// </summary>
        private async Task<TripDocumentItemViewModel> ToTripDocumentItemViewModelAsync(string documentId)
        {
            var orders = _orderRepository.GetTripRelatedOrdersBasedOnDocumentId(CurrentSupplier, documentId);

            if (!orders.Any())
            {
                orders = await _orderRepository.FetchAndCacheOrdersBasedOnDocumentNumberFromCachedApiV4Async(CurrentSupplier, documentId);
            }

            var order = orders?.FirstOrDefault();
            return order is null ? null : new TripDocumentItemViewModel(orders.FirstOrDefault());
        }

        private void Confirm()
        {
            // ConfirmCommand has no CanExecute, so an empty list is rejected here and the screen
            // stays open.
            if (!CanConfirm)
            {
                return;
            }

            Navigation.Close(this, OrderList);
        }

        private void AddDocument()
        {
            // DocumentNumber is read when the background work runs. Each successful lookup appends
            // a new entry, even if the same document is already in the list.
            RunInBackground(async () =>
            {
                var item = await ToTripDocumentItemViewModelAsync(DocumentNumber);
                if (item != null)
                {
                    OrderList.Add(item);
                }
                else
                {
                    await Dialog.AlertAsync(AppResource.DocumentNotFoundMessage);
                }

                RaisePropertyChanged(() => CanConfirm);
            });
        }

        private void DeleteDocument(TripDocumentItemViewModel item)
        {
            OrderList.Remove(item);
            RaisePropertyChanged(() => CanConfirm);
        }
    }
}
