/*
 * Exception type with the standard four constructors; IsWebException treats any instance as a
 * network failure, whatever its message.
 */
using System;
using System.Runtime.Serialization;

namespace Alvevo.SharedLibrary.Models.Exceptions
{
    public class OfflineModeException : Exception
    {
        public OfflineModeException()
        {
        }

        public OfflineModeException(string message) : base(message)
        {
        }

        public OfflineModeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected OfflineModeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
