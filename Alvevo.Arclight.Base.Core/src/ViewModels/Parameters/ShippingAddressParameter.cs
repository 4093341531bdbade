/*
 * Carries an address with its title and label, plus IsEditable and IsEditing flags.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ShippingAddressParameter
    {
        public string Title { get; set; }

        public bool IsEditable { get; set; }

        public WpAddress Address { get; set; }

        public string Label { get; set; }

        public bool IsEditing { get; set; }
    }
}
