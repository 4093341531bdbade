/*
 * Formats an exception into a multi-line text holding its message, type, inner exception and stack
 * trace. The PrintDebugInfo and Debug overloads have empty bodies, so the calls to them in the
 * HTTP helpers produce no output.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.SharedLibrary
{
    public static class DebugUtils
    {
        private const string ExceptionMessageFormat =
"\nMESSAGE: [{0}],\n\nTYPE: [{1}].\n\nINNER EXCEPTION: [{2}],\n\nSTACK TRACE: {3}\n";

        private static IDictionary<string, DateTime> PreviousTimes { get; set; } = new Dictionary<string, DateTime>();

        public static void PrintDebugInfo(string text)
        {
        }

        public static void PrintDebugInfo(this Exception x)
        {
        }

        public static string GetExceptionMessage(this Exception x)
        {
            // string.Format writes a null InnerException or StackTrace as empty brackets. A null
            // exception throws NullReferenceException when its Message is read.
            return string.Format(ExceptionMessageFormat,
                x.Message, x.GetType(), x.InnerException, x.StackTrace);
        }

        public static void Debug(string text, string group = "General")
        {
        }
    }
}
