using System;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Raised when no document number can be issued for a new invoice, for example because the
    /// latest payment related orders could not be fetched to continue the running number.
    /// </summary>
    public class InvoiceIdException : Exception
    {
        public InvoiceIdException() : base(string.Empty)
        {
        }

        public InvoiceIdException(string message) : base(message)
        {
        }
    }
}
