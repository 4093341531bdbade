using System;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class ObjectExtensionMethods
    {
        /// <summary>
        /// Runs the action on the value and hands the same value back, so a call can be chained,
        /// e.g. items.FirstOrDefault(...)?.Apply(item => list.Add(item)).
        /// </summary>
        public static T Apply<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}
