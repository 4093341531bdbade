/*
 * Turns a Refit ApiException into a WpException by trying to read the response body as a
 * WordPress-style error container. WpExceptionFactory builds the error list and picks the message.
 * The WpException constructor then takes the status code from the ApiException and keeps it as the
 * inner exception.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

// ReSharper disable UseObjectOrCollectionInitializer

namespace Alvevo.Arclight.Base.Core.Models.Exceptions
{
    public class WpException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }
        public IList<WpError> Errors { get; set; } = new List<WpError>();
        public string AdditionalMessage { get; set; }

        public WpException(string message, IList<WpError> wpErrors, ApiException apiException,
            string additionalMessage) : base(message, apiException)
        {
            Errors = wpErrors;
            StatusCode = apiException.StatusCode;
            AdditionalMessage = additionalMessage;
        }
    }

    public static class WpExceptionFactory
    {
        public static WpException GetWpException(ApiException apiException, string additionalMessage = null)
        {
            WpErrorContainer wpErrorContainer = null;
            var wpErrors = new List<WpError>();
            var fallbackMessage = "Response content: " + apiException.Content;
            try
            {
                // Any parse failure is swallowed, so a body that is not JSON falls through to the
                // fallback message built from the raw content.
                wpErrorContainer = JsonConvert.DeserializeObject<WpErrorContainer>(apiException.Content);
            }
            catch
            {
                // ignored
            }

            // The container is null when parsing threw or the body held no object; the exception
            // then carries an empty error list.
            if (wpErrorContainer == null)
            {
                return new WpException(fallbackMessage, wpErrors, apiException, additionalMessage);
            }

            if (wpErrorContainer.Errors != null)
            {
                foreach (var error in wpErrorContainer.Errors)
                {
                    wpErrors.Add(error);
                }
            }
            else
            {
                // With no nested Errors list, the container itself is added as the single error.
                wpErrors.Add(wpErrorContainer);
            }

            // The first error's message becomes the exception message. An empty Errors array
            // leaves the list empty, so the fallback text is kept.
            return !wpErrors.Any()
                ? new WpException(fallbackMessage, wpErrors, apiException, additionalMessage)
                : new WpException(wpErrors.First().Message, wpErrors, apiException, additionalMessage);
        }
    }
}
