using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class Pickup
    {
        public WpBranch Store { get; set; }

        public DateTime? PickupDateTime { get; set; }

        public string GetAsOrderNote()
        {
            if (Store == null || !PickupDateTime.HasValue)
            {
                return string.Empty;
            }

            // Writes the store, then the date, then the 12-hour time on separate lines, in the
            // invariant culture. The "Pickup" prefix that PickupSummary expects is not added here.
            return FormattableString.Invariant($"{Store}\n{PickupDateTime.Value:dd/MM/yy}\n{PickupDateTime.Value:hh:mm tt}");
        }
    }
}
