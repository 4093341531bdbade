/*
 * Carries the candidate batch numbers and the one already chosen into a batch selection screen;
 * both are plain settable data with no defaults.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class BatchesParameter
    {
        public IList<string> PossibleBatchNumbers { get; set; }
        public string SelectedBatchNumber { get; set; }
    }
}
