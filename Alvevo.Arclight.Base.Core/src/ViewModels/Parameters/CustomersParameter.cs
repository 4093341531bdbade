/*
 * Configures a customer list screen with a title, a mode, a view mode and a show-all flag; all
 * four are fixed at construction.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CustomersParameter
    {
        public CustomersParameter(Mode mode, NorroVoEnum viewMode, bool mustShowAllUsers, string title)
        {
            Mode = mode;
            MustShowAllUsers = mustShowAllUsers;
            ViewMode = viewMode;
            Title = title;
        }

        public string Title { get; }
        public Mode Mode { get; }
        public NorroVoEnum ViewMode { get; }
        /// <summary>
        /// Derived from ViewMode: true only when it equals NorroVoEnum.CustomerCheckoutAddon, and
        /// false for every other value.
        /// </summary>
        public bool MustSelectCustomerRole => ViewMode == NorroVoEnum.CustomerCheckoutAddon;
        public bool MustShowAllUsers { get; }
    }
}
