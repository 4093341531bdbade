/*
 * Exposes a task payload's type string, readable but not settable through this interface.
 */
namespace Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload
{
    public interface ILvTaskData
    {
        string TaskType { get; }

    }
}
