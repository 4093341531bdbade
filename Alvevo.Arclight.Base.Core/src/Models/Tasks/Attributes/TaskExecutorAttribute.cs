using System;

namespace Alvevo.Arclight.Base.Core.Models.Tasks.Attributes
{
    /// <summary>
    /// Names the executor type that TaskManager builds to perform a task of the marked type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TaskExecutorAttribute : Attribute
    {
        public TaskExecutorAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
