// Stand-in for Syncfusion.Data.Extensions (paid, not served here): the collection helper the code calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.Data.Extensions
{
	public static class EnumerableExtensions
	{
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
	}
}
