/*
 * Classifies exceptions. One method decides whether an exception comes from network or
 * connectivity trouble, and the other decides whether it is one of two exception types treated as
 * recoverable in LiteDB-related code. The network check combines exception types with
 * case-insensitive matches on message text. It uses public prefix constants so other code can
 * match the same messages. An AggregateException counts only when all its inner exceptions
 * qualify, and an HttpRequestException also counts when its inner exception does, so the check
 * recurses through nested wrappers.
 */
using LiteDB;
using Alvevo.SharedLibrary.Models.Exceptions;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;


namespace Alvevo.SharedLibrary.ExtensionMethods
{
    public static class ExceptionExtensionMethods
    {
        /// <summary>
        /// These two are compared against the whole message, ignoring case, not used as prefixes.
        /// </summary>
        const string HandlerDidNotReturnResponseMessage = "Handler did not return a response message.";
        const string NoSuchHostIsKnown = "No such host is known";

        /// <summary>
        /// Matched with StartsWith, ignoring case. IsWebException ties each prefix to one exception
        /// type, except the disposed-object prefix, which applies to any exception type together
        /// with the sockets name.
        /// </summary>
        public const string HtmlResponseExceptionMessagePrefix = "Unexpected character encountered while parsing value: <";
        public const string SslConnectionExceptionMessagePrefix = "The SSL connection could not be established";
        public const string AnErrorOccurredExceptionMessagePrefix = "An error occurred while sending the request";
        public const string NetworkSubsystemIsDownExceptionMessagePrefix = "Network subsystem is down";
        public const string InvalidOrUnrecognizedResponseExceptionMessagePrefix = "The server returned an invalid or unrecognized response";
        public const string TheSocketIsNotConnectedMessagePrefix = "The socket is not connected";
        public const string CannotAccessDisposedObjectMessagePrefix = "Cannot access a disposed object";
        public const string CannotAccessDisposedObjectName = "System.Net.Sockets";


        public static bool IsWebException(this Exception ex)
        {
            // A null exception gives an empty message, so every check below is false and the
            // method returns false.
            var message = ex?.Message ?? "";

            var isHandlerDidNotReturnResponseMessage = message.Equals(ExceptionExtensionMethods.HandlerDidNotReturnResponseMessage, StringComparison.OrdinalIgnoreCase);
            var isNoSuchHostIsKnownMessage = message.Equals(ExceptionExtensionMethods.NoSuchHostIsKnown, StringComparison.OrdinalIgnoreCase);

            // Any message containing "offline" counts, whatever the exception type, and this match
            // is case-sensitive.
            var isOffline = message?.Contains("offline") ?? false;
            var isOfflineModeException = ex is OfflineModeException;
            // A JSON parse that fails on a leading '<' means markup came back where JSON was
            // expected.
            var isWrongLanguageResponseException = ex is JsonReaderException
                && message.StartsWith(HtmlResponseExceptionMessagePrefix, StringComparison.OrdinalIgnoreCase);
            var isSslConnectionException = ex is HttpRequestException
                 && message.StartsWith(SslConnectionExceptionMessagePrefix, StringComparison.OrdinalIgnoreCase);
            var isAnErrorOccurredException = ex is HttpRequestException
                && message.StartsWith(AnErrorOccurredExceptionMessagePrefix, StringComparison.OrdinalIgnoreCase);
            var isInvalidOrUnrecognizedResponseException = ex is HttpRequestException
                && message.StartsWith(InvalidOrUnrecognizedResponseExceptionMessagePrefix, StringComparison.OrdinalIgnoreCase);
            var isNetworkSubsystemIsDownException = ex is IOException
                && message.StartsWith(NetworkSubsystemIsDownExceptionMessagePrefix, StringComparison.OrdinalIgnoreCase);
            var isTheSocketIsNotConnectedException = ex is IOException
                && message.StartsWith(TheSocketIsNotConnectedMessagePrefix, StringComparison.OrdinalIgnoreCase);
            // This check looks only at the message, for any exception type, and needs both the
            // disposed-object prefix and the sockets namespace name.
            var isCannotAccessDisposedObjectMessage = message.StartsWith(CannotAccessDisposedObjectMessagePrefix, StringComparison.OrdinalIgnoreCase)
                && message.Contains(CannotAccessDisposedObjectName, StringComparison.OrdinalIgnoreCase);

            // For an aggregate, only its inner exceptions decide the result, and the flags
            // computed above are ignored; with no inner exceptions, All returns true.
            if (ex is AggregateException ae)
            {
                return ae
                    .InnerExceptions
                    .All(e => e.IsWebException());
            }

            if (ex is WebException
                || ex is SocketException
                || ex is TimeoutException
                || isOffline
                || isOfflineModeException
                || isTheSocketIsNotConnectedException
                || isWrongLanguageResponseException
                || isSslConnectionException
                || isCannotAccessDisposedObjectMessage
                || isAnErrorOccurredException
                || isNetworkSubsystemIsDownException
                || isInvalidOrUnrecognizedResponseException
                || isHandlerDidNotReturnResponseMessage
                || isNoSuchHostIsKnownMessage)
            {
                return true;
            }

            // Any other HttpRequestException qualifies when its inner exception does, and the
            // check recurses; a missing inner exception gives false.
            if (ex is HttpRequestException && (ex.InnerException?.IsWebException() ?? false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only NotSupportedException and InvalidCastException, or their subclasses, count as
        /// recoverable; the message is not inspected.
        /// </summary>
        public static bool IsRecoverableLiteDbRelatedException(this Exception ex)
        {
            if (ex is NotSupportedException || ex is InvalidCastException)
            {
                return true;
            }

            return false;
        }
    }
}
