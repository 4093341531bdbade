using System;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using Xamarin.Essentials.Implementation;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// Core models resolve services from the container as they do once App.Initialize has run
    /// (CartLineItem.ProductDisplayName reads ISettingsService, DateRangeFilter takes IUserDialogs). This registers
    /// Core's own SettingsService, its supplier's cloud settings already cached so nothing is fetched, and the
    /// Acr.UserDialogs stand-in.
    /// Services a rule under test does not touch are passed as null by the tests.
    /// </summary>
    static class CoreContainer
    {
        static readonly object Gate = new object();

        public static SessionService NewSession(string subdomain)
        {
            var session = new SessionService(new FastPreferencesService(new PreferencesImplementation()));
            session.SetCurrentSupplier(new Supplier { Subdomain = subdomain });
            return session;
        }

        /// <summary>Settings of the session's supplier as a finished sync leaves them cached (empty, so all defaults).</summary>
        public static SettingsService NewSettings(SessionService session)
        {
            var preferences = new FastPreferencesService(new PreferencesImplementation());
            var settings = new SettingsService(session, preferences, null, null, null, null);
            settings.SetCloudSettings(null, new WpCloudSettings { SettingsCatalog = new WpCloudSettingsCatalog(), Ordering = new WpCloudOrdering() });
            preferences.SetObject("SiteMeta-" + session.Supplier.Subdomain, new WpSiteMeta());
            preferences.SetObject("SettingsPortal-" + session.Supplier.Subdomain, new WpSettingsPortal());
            return settings;
        }

        public static void EnsureRegistered()
        {
            lock (Gate)
            {
                if (!Mvx.IoCProvider.CanResolve<ISettingsService>())
                    Mvx.IoCProvider.RegisterSingleton<ISettingsService>(NewSettings(NewSession("settings-" + Guid.NewGuid().ToString("N"))));
                if (!Mvx.IoCProvider.CanResolve<IUserDialogs>())
                    Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);
            }
        }
    }
}
