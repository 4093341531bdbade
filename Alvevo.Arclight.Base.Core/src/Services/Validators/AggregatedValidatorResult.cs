/*
 * Collects validator results in the order they are added. The aggregate fails if any collected
 * result failed, and its messages are the non-empty messages of every result, whether failed or
 * not.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class AggregatedValidatorResult
    {
        private IList<ValidatorResult> Results { get; } = new List<ValidatorResult>();

        public bool IsFailed => Results.Any(r => r.IsFailed);

        public IEnumerable<string> ErrorMessages => Results
                                                   .Where(r => !string.IsNullOrEmpty(r.Message))
                                                   .Select(r => r.Message);

        public void UpdateResult (ValidatorResult result)
        {
            Results.Add(result);
        }
    }
}
