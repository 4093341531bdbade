// Stand-in for Xamarin.CommunityToolkit.Markup (not served here): the C# markup helpers the pages call -
// grid placement, bindings and row/column definitions.
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
	/// <summary>
	/// Fluent helpers that set a Grid position or a binding on a view and return that same view for
	/// chaining, plus builders that turn GridLength lists into row and column definitions.
	/// </summary>
	public static class ElementExtensions
	{
		public static TView Row<TView>(this TView view, int row) where TView : BindableObject
		{
			view.SetValue(Grid.RowProperty, row);
			return view;
		}

		public static TView Column<TView>(this TView view, int column) where TView : BindableObject
		{
			view.SetValue(Grid.ColumnProperty, column);
			return view;
		}

		public static TView RowSpan<TView>(this TView view, int span) where TView : BindableObject
		{
			view.SetValue(Grid.RowSpanProperty, span);
			return view;
		}

		public static TView ColumnSpan<TView>(this TView view, int span) where TView : BindableObject
		{
			view.SetValue(Grid.ColumnSpanProperty, span);
			return view;
		}

		public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty property, string path = ".", BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null, object targetNullValue = null, object fallbackValue = null) where TBindable : BindableObject
		{
			bindable.SetBinding(property, new Binding(path, mode, converter, converterParameter, stringFormat, source) { TargetNullValue = targetNullValue, FallbackValue = fallbackValue });
			return bindable;
		}
	}

	public static class GridRowsColumns
	{
		public static GridLength Auto => GridLength.Auto;

		public static GridLength Star => GridLength.Star;

		public static GridLength Stars(double value) => new GridLength(value, GridUnitType.Star);

		public static class Rows
		{
			public static RowDefinitionCollection Define(params GridLength[] heights)
			{
				var rows = new RowDefinitionCollection();
				foreach (var height in heights)
					rows.Add(new RowDefinition { Height = height });
				return rows;
			}
		}

		public static class Columns
		{
			public static ColumnDefinitionCollection Define(params GridLength[] widths)
			{
				var columns = new ColumnDefinitionCollection();
				foreach (var width in widths)
					columns.Add(new ColumnDefinition { Width = width });
				return columns;
			}
		}
	}
}
