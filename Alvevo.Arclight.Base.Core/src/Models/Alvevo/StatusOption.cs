/*
 * Pairs a status display name with a slug, and ToString yields only Name.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class StatusOption
    {
        /// <summary>
        /// A shared 'All' choice that has the localized label and leaves Slug null.
        /// </summary>
        public static readonly StatusOption All = new StatusOption { Name = AppResource.All };

        public string Name { get; set; }
        
        public string Slug { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
