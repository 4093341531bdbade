/*
 * Passes a trip to a create or edit screen. The parameterless constructor leaves Trip null, and
 * IsEditMode starts false in both constructors.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CreateOrUpdateTripParameter
    {
        public LvTrip Trip { get; set; }
        public bool IsEditMode { get; set; }

        public CreateOrUpdateTripParameter()
        {
        }

        public CreateOrUpdateTripParameter(LvTrip trip)
        {
            Trip = trip;
        }
    }
}
