/*
 * Wraps an operation's outcome as a status, an optional value and an optional exception. The
 * constructor is private, so results come from the static factories, and each factory fixes one
 * status that the matching Is property reports. At creation every failure result has an exception,
 * with a default type used when none is passed.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Exceptions;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class TransactionResult<T>
    {
        /// <summary>
        /// Starts as Failed, which each factory then overwrites with its own status.
        /// </summary>
        private TransactionStatus Status { get; set; } = TransactionStatus.Failed;

        private TransactionResult()
        {

        }

        /// <summary>
        /// Called with no arguments, it yields Failed, an InvalidOperationException and default(T),
        /// so IsFailed is true and Exception is set.
        /// </summary>
        public static TransactionResult<T> GetFailedTransactionResult(System.Exception exception = null, T value = default)
        {
            if (exception == null)
                exception = new System.InvalidOperationException();
            return new TransactionResult<T>() { Status = TransactionStatus.Failed, Exception = exception, Value = value };
        }

        /// <summary>
        /// A cancelled result carries neither an exception nor a value.
        /// </summary>
        public static TransactionResult<T> GetCancelledTransactionResult() 
            => new TransactionResult<T>() { Status = TransactionStatus.Cancelled };

        public static TransactionResult<T> GetFailedDueToInternetTransactionResult(System.Exception exception = null, T value = default)
        {
            // Connectivity failures default to ConnectivityFailureException, so the exception type
            // also marks this case.
            if (exception == null)
                exception = new ConnectivityFailureException();
            return new TransactionResult<T>() { Status = TransactionStatus.FailedDueToInternet, Exception = exception, Value = value };
        }

        public static TransactionResult<T> GetFailedDueToInsufficientPaymentAmount(System.Exception exception = null, T value = default)
        {
            if (exception == null)
                exception = new System.InvalidOperationException();
            return new TransactionResult<T>() { Status = TransactionStatus.FailedDueToInsufficientPaymentAmount, Exception = exception, Value = value };
        }

        public static TransactionResult<T> GetSuccessfulTransactionResult(T value)
            => new TransactionResult<T>() { Status = TransactionStatus.Successful, Value = value };

        public T Value { get; private set; }

        public System.Exception Exception { get; set; }

        public bool IsSuccessful => Status == TransactionStatus.Successful;

        public bool IsFailedDueToInternet => Status == TransactionStatus.FailedDueToInternet;

        public bool IsFailedDueToInsufficientPaymentAmount => Status == TransactionStatus.FailedDueToInsufficientPaymentAmount;

        public bool IsFailed => Status == TransactionStatus.Failed;

        public bool IsCancelled => Status == TransactionStatus.Cancelled;
    }
}
