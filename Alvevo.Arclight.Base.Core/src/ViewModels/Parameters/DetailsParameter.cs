/*
 * Selects a details mode and, optionally, a customer; a null CustomerId means no customer was
 * given.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class DetailsParameter
    {
        public DetailsMode Mode { get; set; }
        public int? CustomerId { get; set; }
    }
}
