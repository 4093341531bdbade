/*
 * Adds to a payment method a logo path, a merchant charge rate, a next-payment-date rule and an
 * outstanding total including charges.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
    public interface IMangoCreditProvider : IPaymentMethod
    {
        string MangoCreditProviderLogoPath { get; }
        decimal MerchantChargeRatePercent { get; }
        DateTime GetNextPaymentDate(DateTime invoiceDate);
        decimal GetOutstandingTotalIncludingCharges(decimal totalOutstanding);
    }
}
