/*
 * Result of an operation that either succeeded with a value or failed. Value throws
 * InvalidOperationException on a failed result, so check IsSuccessful first.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results
{
	public class Result<T> : IResult<T>
	{
		public Result(bool isSuccessful, T value)
		{
			IsSuccessful = isSuccessful;
			Value = value;
		}

		public bool IsSuccessful { get; }

		public T Value
		{
			get
			{
				if (!IsSuccessful)
				{
					throw new InvalidOperationException("An unsuccessful result doesn't have a value.");
				}

				return _value;
			}
			private set => _value = value;
		}
		private T _value;
	}
}
