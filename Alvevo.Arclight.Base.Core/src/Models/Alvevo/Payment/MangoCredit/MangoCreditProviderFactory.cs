/*
 * Picks the credit provider that accepts a given payment mode and user. Providers are found by
 * type scan and built through the MvvmCross IoC container once, on first use, then cached for the
 * factory's lifetime. The chosen provider gets InitializeParameters with the user before it is
 * returned. Because instances are reused, a later call sets up the same object again. Returns null
 * when no provider matches.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;
using Alvevo.SharedLibrary.Utils;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
    public class MangoCreditProviderFactory : IMangoCreditProviderFactory
    {
        private IList<IMangoCreditProvider> _allMangoCreditProviders;

        private IList<IMangoCreditProvider> AllMangoCreditProviders
        {
            get => _allMangoCreditProviders ?? (_allMangoCreditProviders = GetAllMangoCreditProviders());
        }

        private IList<IMangoCreditProvider> GetAllMangoCreditProviders()
        {
            return TypeUtil.GetImplementationTypes<IMangoCreditProvider>().Select(t => (IMangoCreditProvider) Mvx.IoCProvider.IoCConstruct(t)).ToList();
        }

        public IMangoCreditProvider GetMangoCreditProvider(PaymentMode mode, WpUser user)
        {
            foreach (var p in AllMangoCreditProviders)
            {
                // The first match in list order wins when more than one provider would accept.
                if (p.IsAvailableFor(mode, user))
                {
                    p.InitializeParameters(user);
                    return p;
                }
            }

            return null;
        }
    }
}
