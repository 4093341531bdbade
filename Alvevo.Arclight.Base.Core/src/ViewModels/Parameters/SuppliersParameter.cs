/*
 * Carries a subdomain string that cannot change after construction.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class SuppliersParameter
    {
        public SuppliersParameter(string subdomain)
        {
            Subdomain = subdomain;
        }

        public string Subdomain { get; }
    }
}
