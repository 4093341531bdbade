/*
 * Declares storage for a list of System.Net cookies, the domain Uri they belong to, and clearing.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICookieManager
    {
        void SetCookies(IList<Cookie> cookies);
        IList<Cookie> GetCookies();
        Uri GetCookieDomainUri();
        void SetCookieDomainUri(Uri baseAddress);
        void ClearCookies();
    }
}
