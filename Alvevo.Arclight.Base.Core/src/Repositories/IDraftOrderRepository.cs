namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Draft orders a task keeps while it is being performed. The task executors that take it call
    /// no member of it yet.
    /// </summary>
    public interface IDraftOrderRepository
    {
    }
}
