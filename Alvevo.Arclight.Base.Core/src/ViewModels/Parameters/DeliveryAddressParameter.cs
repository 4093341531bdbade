/*
 * Gives a delivery address screen its mode, the selected address and the list to choose from. The
 * two address members stay null unless the caller sets them.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class DeliveryAddressParameter
    {
        public Mode Mode { get; set; }
        public WpAddress SelectedAddress { get; set; }
        public IList<WpAddress> Addresses { get; set; }
    }
}
