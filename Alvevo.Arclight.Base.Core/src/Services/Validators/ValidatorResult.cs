/*
 * Carries a validator's outcome: whether it failed, and the message to show, which may be null or
 * empty when it passed.
 */
namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class ValidatorResult
    {
        public bool IsFailed { get; set; }
        public string Message { get; set; }

        public ValidatorResult(bool isFailed, string message)
        {
            IsFailed = isFailed;
            Message = message;
        }
    }
}
