/*
 * Exception with the three usual constructors; the parameterless one passes an empty string
 * instead of the default system message.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Exceptions
{
    public class PaymentFailedException : Exception
    {
        public PaymentFailedException() : base(string.Empty)
        {
        }

        public PaymentFailedException(string message) : base(message)
        {
        }

        public PaymentFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
