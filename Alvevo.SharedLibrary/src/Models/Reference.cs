/*
 * Mutable box around a value, with implicit conversions in both directions.
 */
namespace Alvevo.SharedLibrary.Models
{
    public class Reference<T>
    {
        public Reference()
        {
        }

        public Reference(T value)
        {
            this.Value = value;
        }

        public T Value { get; set; }

        public override string ToString() => this.Value?.ToString() ?? string.Empty;

        /// <summary>
        /// Converting a null Reference to T throws a NullReferenceException.
        /// </summary>
        public static implicit operator T(Reference<T> r) => r.Value;

        public static implicit operator Reference<T>(T value) => new Reference<T>(value);
    }
}
