/*
 * Holds, for one product, the quantity recorded at a stock count, the quantity from order history,
 * and when the stock count happened, as bindable properties. The values are set once in the
 * constructor through the notifying setters and can be changed later. The event date is also
 * exposed as a short display string that is raised whenever the date changes.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class OrderPromptHistoryCatalogItem : BaseItemViewModel
    {
        /// <summary>
        /// Assigns through the property setters, so the same equality checks and notifications
        /// apply as for later changes.
        /// </summary>
        public OrderPromptHistoryCatalogItem(decimal productId, decimal stockCountQuantity, decimal orderHistoryQuantity, DateTime eventDate)
        {
            ProductId = productId;
            StockCountQuantity = stockCountQuantity;
            OrderHistoryQuantity = orderHistoryQuantity;
            StockCountEventDate = eventDate;
        }

        private decimal _productId;
        /// <summary>
        /// The product identifier is held as a decimal and compared by numeric value.
        /// </summary>
        public decimal ProductId
        {
            get => _productId;
            set
            {
                if (decimal.Equals(_productId, value))
                    return;

                _productId = value;
                RaisePropertyChanged(() => ProductId);
            }
        }

        private decimal _stockCountQuantity;
        public decimal StockCountQuantity
        {
            get => _stockCountQuantity;
            set
            {
                if (decimal.Equals(_stockCountQuantity, value))
                    return;

                _stockCountQuantity = value;
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }

        private decimal _orderHistoryQuantity;
        public decimal OrderHistoryQuantity
        {
            get => _orderHistoryQuantity;
            set
            {
                if (decimal.Equals(_orderHistoryQuantity, value))
                    return;

                _orderHistoryQuantity = value;
                RaisePropertyChanged(() => OrderHistoryQuantity);
            }
        }

        private DateTime _stockCountEventDate;
        public DateTime StockCountEventDate
        {
            get => _stockCountEventDate;
            set
            {
                if (DateTime.Equals(_stockCountEventDate, value))
                    return;

                _stockCountEventDate = value;
                // The display string is derived from the date, so it is raised together with it.
                RaisePropertyChanged(() => StockCountEventDateString);
                RaisePropertyChanged(() => StockCountEventDate);
            }
        }

        /// <summary>
        /// ToLocalTime leaves Local values unchanged and treats Unspecified values as UTC. "dd/MMM"
        /// gives a two-digit day and the abbreviated month name of the current culture, for example
        /// "05/Mar" for the fifth of March in English.
        /// </summary>
        public string StockCountEventDateString => StockCountEventDate.ToLocalTime().ToString("dd/MMM");
    }
}
