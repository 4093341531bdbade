/*
 * Holds one net amount for a period labelled by a string.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo;


public class MonthlySummary
{
    public string MonthYearPeriod { get; set; }

    public decimal NetAmount { get; set; }

    public MonthlySummary()
    {
    }
}
