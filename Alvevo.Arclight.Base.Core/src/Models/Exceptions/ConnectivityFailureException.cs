/*
 * Exception with the three usual constructors; the parameterless one passes an empty string to the
 * base instead of the default system message.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Exceptions
{
    public class ConnectivityFailureException : Exception
    {
        public ConnectivityFailureException() : base(string.Empty)
        {
        }

        public ConnectivityFailureException(string message) : base(message)
        {
        }

        public ConnectivityFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
