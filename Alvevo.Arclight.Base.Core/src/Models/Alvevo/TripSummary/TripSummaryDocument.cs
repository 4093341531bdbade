namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    /// <summary>
    /// Place of a trip summary part in the printed or PDF output; the parts are ordered by this
    /// number (sales summary 10, stocks 20, payments 30, returns 50, payment list 60).
    /// </summary>
    public enum TripSummaryDocument
    {
        InvoiceList = 40
    }
}
