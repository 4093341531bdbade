/*
 * Builds a support contact message from the session's current user and supplier, the app
 * configuration and the device info, then opens it through the injected browser as a WhatsApp
 * message or a Telegram bot link. The WhatsApp path sends either a fixed resource text for direct
 * B2C apps or a multi-line block of user and device details. The Telegram path packs a short
 * dash-separated summary into the link's start parameter after normalizing it. Both launch methods
 * read CurrentUser and Supplier without null checks, so a signed-in session is required. The
 * login-problem path reads no session state and hands any failure to the calling page.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utils;
using Xamarin.Essentials.Interfaces;
using Device= Xamarin.Forms.Device;

namespace Alvevo.Arclight.Base.Core.Services {
    public class SupportService : ISupportService {
        private readonly ISessionService _session;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IAppVersionService _appVersion;
        private readonly IBrowser _browser;

        public SupportService(
            ISessionService session,
            IAppConfigurationService appConfiguration, 
            IDeviceInfo deviceInfo,
            IAppVersionService appVersion,
            IBrowser browser) {

            _session = session;
            _deviceInfo = deviceInfo;
            _appVersion = appVersion;
            _browser = browser;
            _appConfiguration = appConfiguration;
        }

        public async Task LaunchWhatsappSupportAsync() {
            var currentUser = _session.CurrentUser;

            var userPhone = currentUser.Phone;
            var userEmail = currentUser.Email;
            var siteName = _session.Supplier.Name;
            var appName = _appConfiguration.AmplitudeAppName;
            var platform = _deviceInfo.Platform.ToString();
            var idiom = _deviceInfo.Idiom.ToString();
            var manufacturer = _deviceInfo.Manufacturer;
            var model = _deviceInfo.Model;
            var osVersion = _deviceInfo.VersionString;
            var appVersion = _appVersion.GetCurrentAppVersionString();

            string message;
            if (_appConfiguration.IsDirectB2C) {
                message = AppResource.NorroVoSupportMessage;
            }
            else { 
                var whatsappMessageBuilder = new StringBuilder();
                // The email line is left out when EmailUtil reports a placeholder address, and the
                // phone line is left out when the phone is blank. The site, app and device lines
                // are always written.
                if (!EmailUtil.IsPlaceholder(userEmail))
                    whatsappMessageBuilder.Append($"Email: {userEmail}\n");
                if (!string.IsNullOrWhiteSpace(userPhone))
                    whatsappMessageBuilder.Append($"Phone: {userPhone}\n");
                whatsappMessageBuilder.Append($"Site: {siteName}\n");
                whatsappMessageBuilder.Append($"App: {appName} v{appVersion}\n");
                whatsappMessageBuilder.Append($"Device: {platform} {osVersion} {idiom} ({manufacturer} {model})\n\n");
                // The empty line written at the end of the device line separates the details from
                // the greeting, so the user's own text follows the greeting.
                whatsappMessageBuilder.Append("Hi Alvevo support,\n");

                message = whatsappMessageBuilder.ToString();
            }

            await UiUtils.SendWhatsappMessageAsync(_browser, ConstantValues.GetSupportPhone(_appConfiguration), message);
        }

        public async Task LaunchTelegramSupportAsync() {
            var currentUser = _session.CurrentUser;

            var userPhone = currentUser.Phone;
            var userEmail = currentUser.Email;
            var siteName = _session.Supplier.Subdomain;
            // Substring(0, 3) keeps only the first three characters to shorten the link, for
            // example "Android" becomes "And" and "Phone" becomes "Pho". Each of these strings
            // needs at least three characters, or Substring throws.
            var appName = _appConfiguration.AmplitudeAppName.Substring(0, 3);
            var platform = _deviceInfo.Platform.ToString().Substring(0, 3);
            var idiom = _deviceInfo.Idiom.ToString().Substring(0, 3);
            var osVersion = _deviceInfo.VersionString;
            var appVersion = _appVersion.GetCurrentAppVersionString();

            var message = $"{appName}-{appVersion}-{siteName}-{platform}{osVersion}{idiom}-{userPhone}-{userEmail}";
            // Telegram deep-link start parameters accept at most 64 characters from letters,
            // digits, underscore and dash, so the raw summary is reduced to that form first.
            var finalMessage = NormalizeForTelegramLink(message);
            var telegramUsername = "HelpDeskAssistant";
            var telegramLink = $"https://t.me/{telegramUsername}?start={finalMessage}";

            // The browser is opened on the UI thread.
            await Device.InvokeOnMainThreadAsync(async () => {
                await _browser.OpenAsync(telegramLink);
            });
        }

        /// <summary>
        /// Underscores are also removed, because only lowercase letters, digits, whitespace and
        /// dashes survive the first step. Whitespace is collapsed before it is turned into dashes,
        /// so a run of spaces becomes a single dash.
        /// </summary>
        private string NormalizeForTelegramLink(string phrase) {
            phrase = phrase.ToLower();
            
            // Step 1: Remove all characters that are not allowed
            phrase = Regex.Replace(phrase, "[^a-z0-9\\s-]", string.Empty);
            
            // Step 2: Replace all spaces with single space and trim beginning and ending spaces
            phrase = Regex.Replace(phrase, "\\s+", " ").Trim();
            
            // Step 3: Replace a single space with a dash
            phrase = Regex.Replace(phrase, "\\s", "-");
            
            // Step 4: Limit to 64 characters
            if (phrase.Length > 64)
                phrase = phrase.Substring(0, 64);
            
            // The result is empty when the input contains no allowed characters.
            return phrase;
        }

        /// <summary>
        /// Any exception from looking up the support phone or sending the message is caught and
        /// passed to guessPage.HandleException.
        /// </summary>
        public async Task LaunchWhatsappSupportForLoginProblemAsync(IGuessPage guessPage) {
            try {
                var supportPhone = ConstantValues.GetSupportPhone(_appConfiguration);
                await UiUtils.SendWhatsappMessageAsync(_browser, supportPhone, AppResource.LoginProblemMessage);
            } catch (Exception e) {
                guessPage.HandleException(e, true);
            }
           
        }
    }
}
