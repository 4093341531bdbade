/*
 * An unsuccessful result with no value; reading its Value throws.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results
{
	public class Failure<T> : Result<T>
	{
		public Failure() : base(false, default)
		{
		}
	}
}
