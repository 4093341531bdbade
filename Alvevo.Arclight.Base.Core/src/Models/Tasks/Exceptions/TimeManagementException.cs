using System;

namespace Alvevo.Arclight.Base.Core.Models.Tasks.Exceptions
{
    /// <summary>
    /// The back end refused an attendance or visit entry (check-in, check-out, absence); the
    /// message says why and is shown to the user as it is.
    /// </summary>
    public class TimeManagementException : Exception
    {
        public TimeManagementException(string message) : base(message)
        {
        }
    }
}
