/*
 * Holds the subdomains and configuration key for the white-label builds, along with a lookup of
 * the NorroVo subdomain. GetNorroVoSubdomainAsync returns the UAT subdomain constant. The private
 * helper reads the subdomain from remote configuration through IFetchService and caches it in a
 * static field. On an error it returns an empty string.
 */
using System;
using MvvmCross;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Constants
{
    public static class WhiteLabelConstants
    {
        /// <summary>
        /// Public alias for the private GarneroSubdomain; a const may refer to one declared later
        /// in the class.
        /// </summary>
        public const string DirectWhiteLabelSupplierSubdomain = GarneroSubdomain;
        private const string GarneroSubdomain = "directsupplier";
        private const string NorroVoProductionSubdomain = "loyaltyclub-new";
        private const string NorroVoTestOneSubdomain = "loyaltyclub-test";
        private const string NorroVoTestTwoSubdomain = "loyaltyclub-test2";
        private const string NorroVoUatSubdomain = "loyaltyclub-uat";
        public const string NorroVoApplicationName = "Loyalty Club";
        public const string NorroVosSubdomainKey = "NorroVos_Subdomain";
        /// <summary>
        /// Cache for the fetched subdomain; an empty value means nothing has been loaded yet.
        /// </summary>
        private static string NorroVoSubdomainValue = string.Empty;

        /// <summary>
        /// Returns the UAT subdomain constant without awaiting anything, so the task is already
        /// complete when it is returned.
        /// </summary>
        public static async Task<string> GetNorroVoSubdomainAsync()
        {
            return NorroVoUatSubdomain;
        }

        private static async Task<string> GetSubdomainFromAzureConfigAsync()
        {
            try
            {
                // An empty or null fetch result leaves the cache empty, so the next call fetches
                // again.
                if (!string.IsNullOrEmpty(NorroVoSubdomainValue))
                {
                    return NorroVoSubdomainValue;
                }

                var fetchService = Mvx.IoCProvider.Resolve<IFetchService>();
                NorroVoSubdomainValue = await fetchService.GetAzureConfigurationAsync(NorroVosSubdomainKey);
                return NorroVoSubdomainValue;
            }
            catch (Exception ex)
            {
                // Any exception is logged and yields an empty string, and the cache keeps its
                // previous value.
                ex.PrintDebugInfo();
                return string.Empty;
            }
        }
    }
}
