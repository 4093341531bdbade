namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Registered by App through the "Repository" name ending, so the task executors that take an
    /// IDraftOrderRepository can be built.
    /// </summary>
    public class DraftOrderRepository : IDraftOrderRepository
    {
    }
}
