/*
 * Sends each analytics event to both Segment and App Center after tagging it with shared context:
 * the app name from configuration, runtime platform, device idiom, app version, supplier
 * subdomain, user email and a fixed Arclight flag. TrackEvent picks the user id and stamps the
 * dictionary. It then hands the same data to both backends, with App Center getting a string-only
 * copy. Identify separately loads the signed-in account and registers its profile fields with
 * Segment under the account email.
 */
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Resources;
using Segment.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        /// <summary>
        /// AnnotateWithRequiredData writes these property names into every event, and a caller
        /// value under any of these names is overwritten.
        /// </summary>
        public const string SupplierCodeKey = "Supplier code";
        public const string AppKey = "App";
        public const string OperatingSystemKey = "Operating system";
        public const string PlatformKey = "Platform";
        public const string VersionKey = "Version";
        public const string UserEmailKey = "User Email";
        public const string IsArclightKey = "Is Arclight";

        private readonly IAzureService _azure;
        private readonly ISessionService _session;
        private readonly IAppVersionService _appVersion;
        private readonly IAppConfigurationService _appConfiguration;

        public AnalyticsService(ISessionService session, IAppVersionService appVersion, IAzureService azure, IAppConfigurationService appConfiguration)
        {
            _session = session;
            _appVersion = appVersion;
            _azure = azure;
            _appConfiguration = appConfiguration;
        }

        /// <summary>
        /// The caller's dictionary is changed in place and gains the annotation keys. A null
        /// dictionary is swapped for an empty one so the event still carries them.
        /// </summary>
        public void TrackEvent(string name, IDictionary<string, object> data)
        {
            if (data == null)
            {
                data = new Dictionary<string, object>();
            }

            var userId = GetUserId();
            AnnotateWithRequiredData(data, userId);

            Segment.Analytics.Client.Track(userId, name, data);

            // This runs after annotation, so App Center receives the same keys as Segment, minus
            // null values.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, ToAppCenterProperties(data));
        }

        private void AnnotateWithRequiredData(IDictionary<string, object> data, string userId)
        {
            data[AppKey] = GetAppType();
            data[OperatingSystemKey] = Device.RuntimePlatform;
            data[PlatformKey] = Device.Idiom.ToString();
            data[VersionKey] = _appVersion.GetCurrentAppVersionString();
            data[SupplierCodeKey] = _session.Supplier?.Subdomain;
            data[UserEmailKey] = userId;
            data[IsArclightKey] = true;
        }

        /// <summary>
        /// Keeps only non-null values, converted with ToString; for example true becomes "True" and
        /// a missing supplier code is left out.
        /// </summary>
        private Dictionary<string, string> ToAppCenterProperties(IDictionary<string, object> data)
        {
            var result = new Dictionary<string, string>();

            if (data != null)
            {
                foreach (var key in data.Keys)
                {
                    if (data[key] != null)
                    {
                        result[key] = data[key].ToString();
                    }
                }
            }

            return result;
        }

        private string GetUserId()
        {
            // A null user and a blank or whitespace email both fall back to the "Anonymous" id.
            if (!string.IsNullOrWhiteSpace(_session.CurrentUser?.Email)) return _session.CurrentUser.Email;

            return "Anonymous";
           
        }

        private string GetAppType()
        {
            return _appConfiguration.AmplitudeAppName;
        }

        public async Task Identify()
        {
            // Traits come from the account fetched here, not from the session user that TrackEvent
            // reads, and the account email serves as the Segment user id.
            User account = await _azure.GetSignedInUser(false);

            Segment.Client analytics = Segment.Analytics.Client;

            analytics.Identify(account.Email, new Traits
            {
                {"Email", account.Email },
                { "Phone", account.Phone },
                { "First name", account.FirstName },
                { "Last name", account.LastName },
                { "Company name", account.CompanyName},
                { "Company registration number", account.CompanyRegistrationNumber },
                { "Street Address", account.StreetAddress },
                { "Postcode", account.Postcode },
                { "City", account.City },
                { "State", account.State },
                { "Country", account.Country }
            });
        }
    }
}
