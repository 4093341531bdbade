/*
 * Lists the current payment states of an invoice.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public enum InvoiceCurrentPaymentStatus
    {
        /// <summary>
        /// With no explicit values, these are numbered 0, 1 and 2.
        /// </summary>
        OverdueOrLatePayment, Outstanding, Paid
    }
}
