/*
 * A successful result wrapping the given value, which Value then returns.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results
{
	public class Success<T> : Result<T>
	{
		public Success(T value) : base(true, value)
		{
		}
	}
}
