/*
 * Holds the batch items entered on a batch screen, together with free-text remarks.
 */
using System.Collections.Generic;

using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class NewBatchesResult
    {
        public IList<BatchItem> BatchesItems { get; set; }
        public string Remarks { get; set; }
    }
}
