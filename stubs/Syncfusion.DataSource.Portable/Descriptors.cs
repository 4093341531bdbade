// Stand-in for Syncfusion.DataSource (Syncfusion.DataSource.Portable, paid, not served here):
// the sort and group descriptions a DataSource applies, and the group it makes (GroupResult, which the pages
// find under Syncfusion.DataSource.Extensions).
using System;
using System.Collections.Generic;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
	public enum ListSortDirection
	{
		Ascending,
		Descending
	}

	public enum LiveDataUpdateMode
	{
		Default,
		AllowDataShaping
	}

	public class SortDescriptor
	{
		/// <summary>Property (or dotted path) of the item to sort by.</summary>
		public string PropertyName { get; set; }

		public ListSortDirection Direction { get; set; }

		/// <summary>Compares items instead of their property values when set.</summary>
		public IComparer<object> Comparer { get; set; }
	}

	public class GroupDescriptor
	{
		/// <summary>Property (or dotted path) of the item whose value is its group key.</summary>
		public string PropertyName { get; set; }

		/// <summary>Makes the group key of an item; wins over PropertyName when set.</summary>
		public Func<object, object> KeySelector { get; set; }

		/// <summary>Orders the groups when set; otherwise they are ordered by key.</summary>
		public IComparer<GroupResult> Comparer { get; set; }
	}
}

namespace Syncfusion.DataSource.Extensions
{
	/// <summary>One group of a DataSource: its key and the items (or sub-groups) under it.</summary>
	public class GroupResult
	{
		public object Key { get; internal set; }

		public int Level { get; internal set; }

		public bool IsExpand { get; set; } = true;

		public IList<object> Items { get; internal set; } = new List<object>();

		public IList<GroupResult> SubGroups { get; internal set; } = new List<GroupResult>();

		public int Count => Items.Count;

		public override string ToString() => Key?.ToString();
	}
}
