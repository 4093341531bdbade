/*
 * Exception with the three usual constructors; the parameterless one passes an empty string
 * instead of the default system message.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Exceptions
{
    public class UserCanceledException : Exception
    {
        public UserCanceledException() : base(string.Empty)
        {
        }

        public UserCanceledException(string message) : base(message)
        {
        }

        public UserCanceledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
