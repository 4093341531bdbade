/*
 * Pairs a display name with an optional user; All is a shared instance that has the localized
 * label and no user.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class UserOption
    {
        public static readonly UserOption All = new UserOption { Name = AppResource.All };

        public string Name { get; set; }

        public WpUser User { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
