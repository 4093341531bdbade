/*
 * Holds the display state of one payment row as bindable properties. Each setter stores the value
 * in its backing field and tells the view of the change, almost always through the base class's
 * SetProperty. No property is derived from another, so whoever fills the item must set related
 * values together. The item itself does no loading, validation or formatting.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class PaymentItemViewModel : BaseItemViewModel
    {
        #region Private Fields
        private string _companyName;
        private string _currencySymbol;
        private DateTime _date;
        private string _displayDocumentNumbers;
        private string _documentNumber;
        private int _id;
        private IPaymentMethod _paymentMethod;
        private WpOrder _paymentOrder;
        private string _paymentOrderId;
        private string _temporaryReceiptNumber;
        private string _representativeName;
        private bool _shouldShowRepresentativeName;
        private string _status;
        private decimal _total;
        #endregion

        #region Public Properties

        public string CompanyName
        {
            get { return _companyName; }
            set { SetProperty(ref _companyName, value); }
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            set { SetProperty(ref _currencySymbol, value); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }

        public string DisplayDocumentNumbers
        {
            get { return _displayDocumentNumbers; }
            set { SetProperty(ref _displayDocumentNumbers, value); }
        }

        public string DocumentNumber
        {
            get { return _documentNumber; }
            set { SetProperty(ref _documentNumber, value); }
        }

        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public IPaymentMethod PaymentMethod
        {
            get { return _paymentMethod; }
            set
            {
                // The static Equals treats two nulls as equal and otherwise uses the stored
                // method's own Equals, so assigning an equal method is ignored and raises no
                // change event.
                if (Equals(_paymentMethod, value))
                    return;

                _paymentMethod = value;
                // The expression form names the property through the lambda rather than a string,
                // so renaming the property keeps the event in step.
                RaisePropertyChanged(() => PaymentMethod);
            }
        }

        /// <summary>
        /// Read-only and read again from the resource on each get, so it follows the current
        /// resource text but never raises a change event of its own.
        /// </summary>
        public string DefaultPaymentMethodName => AppResource.Others;

        /// <summary>
        /// The order object and the id in PaymentOrderId are kept in separate fields, and setting
        /// one leaves the other untouched.
        /// </summary>
        public WpOrder PaymentOrder
        {
            get { return _paymentOrder; }
            set { SetProperty(ref _paymentOrder, value); }
        }

        public string PaymentOrderId
        {
            get { return _paymentOrderId; }
            set { SetProperty(ref _paymentOrderId, value); }
        }

        public string TemporaryReceiptNumber
        {
            get { return _temporaryReceiptNumber; }
            set { SetProperty(ref _temporaryReceiptNumber, value); }
        }

        public string RepresentativeName
        {
            get { return _representativeName; }
            set { SetProperty(ref _representativeName, value); }
        }

        /// <summary>
        /// A flag set from outside and not derived from whether RepresentativeName holds any text.
        /// </summary>
        public bool ShouldShowRepresentativeName
        {
            get { return _shouldShowRepresentativeName; }
            set { SetProperty(ref _shouldShowRepresentativeName, value); }
        }

        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public decimal Total
        {
            get { return _total; }
            set { SetProperty(ref _total, value); }
        }


        #endregion
    }
}
