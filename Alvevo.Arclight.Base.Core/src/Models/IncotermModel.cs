/*
 * Holds an incoterm's type and its from and to values as plain strings.
 */
namespace Alvevo.Arclight.Base.Core.Models
{
	public class IncotermModel 
	{
		public string IncotermType { get; set; }

		public string IncotermFrom { get; set; }

		public string IncotermTo { get; set; }
	}
}
