/*
 * Exception with the three usual constructors; the parameterless one passes an empty string to the
 * base instead of the default system message.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Exceptions
{
    public class LocalDatabaseChangedException : Exception
    {
        public LocalDatabaseChangedException() : base(string.Empty)
        {
        }

        public LocalDatabaseChangedException(string message) : base(message)
        {
        }

        public LocalDatabaseChangedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
