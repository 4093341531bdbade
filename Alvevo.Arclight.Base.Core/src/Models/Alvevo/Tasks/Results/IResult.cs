/*
 * Generic outcome holding a success flag and a typed value.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results {
    public interface IResult<T> {
        bool IsSuccessful { get; }
        T Value { get; }
    }
}
