/*
 * Holds the two string labels that mark a task as completed or incomplete.
 */
namespace Alvevo.Arclight.Base.Core.Enums
{
    public class TaskCompletion
    {
        public const string Completed = "Completed";

        public const string Incomplete = "Incomplete";
    }
}
