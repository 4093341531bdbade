namespace Alvevo.Arclight.Base.Core.Models.Tasks.Exceptions
{
    /// <summary>
    /// The visit was already checked in; uploading a check-in again counts as done.
    /// </summary>
    public class DoubleCheckInException : TimeManagementException
    {
        public DoubleCheckInException(string message) : base(message)
        {
        }
    }
}
