using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Services.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// Take-order task: performing it opens the catalog for the visited customer.
    /// </summary>
    [TaskExecutor(typeof(TakeOrderTaskExecutor))]
    public class TakeOrderTask : BaseTask
    {
    }
}
