/*
 * Stores a list of cookies and the URI they belong to in the preferences service, each under its
 * own fixed key. The getters return null when nothing has been stored. ClearCookies removes both
 * entries together, so the cookies and their domain are never left half-cleared.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class CookieManager : ICookieManager
    {
        /// <summary>
        /// nameof gives the key strings "Cookies" and "CookiesDomain", so renaming these constants
        /// changes the stored keys and orphans data saved under the old names.
        /// </summary>
        private const string Cookies = nameof(Cookies);
        private const string CookiesDomain = nameof(CookiesDomain);

        private readonly IFastPreferencesService _preferencesService;

        public CookieManager(IFastPreferencesService preferencesService)
        {
            _preferencesService = preferencesService;
        }

        public IList<Cookie> GetCookies()
        {
            return _preferencesService.GetObject<List<Cookie>>(Cookies, null);
        }

        public void SetCookies(IList<Cookie> cookies)
        {
            _preferencesService.SetObject(Cookies, cookies);
        }

        public Uri GetCookieDomainUri()
        {
            return _preferencesService.GetObject<Uri>(CookiesDomain, null);
        }

        public void SetCookieDomainUri(Uri baseAddress)
        {
            _preferencesService.SetObject(CookiesDomain, baseAddress);
        }

        public void ClearCookies()
        {
            _preferencesService.Remove(Cookies);
            _preferencesService.Remove(CookiesDomain);
        }
    }

}
