/*
 * Holds a dated status entry; the text properties convert Date to local time and format it with
 * current-culture month and AM/PM names.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CallRateModel
    {
        public DateTime Date { get; set; }

        public DateTime LocalDate => Date.ToLocalTime();

        public string CompanyName { get; set; }

        public string Status { get; set; }

        public string LocalDateText => LocalDate.ToString("dd MMM yyyy");

        public string LocalTimeText => LocalDate.ToString("h:mm tt");
    }
}
