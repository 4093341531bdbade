// Stand-in for Syncfusion.DataSource.DataSource (Syncfusion.DataSource.Portable, paid, not served here):
// takes a Source list and gives the DisplayItems - the items filtered by Filter, sorted by SortDescriptors
// and, with GroupDescriptors, a GroupResult before the items of each group. It follows changes of the
// source collection and of the descriptors; BeginInit/EndInit batch them into one refresh.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
	public class DataSource : INotifyPropertyChanged, IDisposable
	{
		IEnumerable source;
		Predicate<object> filter;
		int initDepth;
		bool refreshPending;
		List<object> displayItems = new List<object>();
		List<GroupResult> groups = new List<GroupResult>();
		readonly List<INotifyPropertyChanged> watchedItems = new List<INotifyPropertyChanged>();

		public DataSource()
		{
			SortDescriptors.CollectionChanged += (s, e) => Refresh();
			GroupDescriptors.CollectionChanged += (s, e) => Refresh();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raised after DisplayItems were rebuilt.</summary>
		public event EventHandler DisplayItemsChanged;

		public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();

		public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

		/// <summary>With AllowDataShaping a changed item property re-sorts, re-filters and re-groups.</summary>
		public LiveDataUpdateMode LiveDataUpdateMode { get; set; }

		public DataPager DataPager { get; } = new DataPager();

		public IEnumerable Source
		{
			get => source;
			set
			{
				if (ReferenceEquals(source, value))
					return;
				if (source is INotifyCollectionChanged oldCollection)
					oldCollection.CollectionChanged -= OnSourceCollectionChanged;
				source = value;
				if (source is INotifyCollectionChanged newCollection)
					newCollection.CollectionChanged += OnSourceCollectionChanged;
				OnPropertyChanged(nameof(Source));
				Refresh();
			}
		}

		public Predicate<object> Filter
		{
			get => filter;
			set
			{
				filter = value;
				OnPropertyChanged(nameof(Filter));
				Refresh();
			}
		}

		/// <summary>Groups at the top level, in display order.</summary>
		public IList<GroupResult> Groups => groups;

		/// <summary>What a list shows, in order: group headers (GroupResult) and items.</summary>
		public IList<object> DisplayItems => displayItems;

		public object GetItemAt(int index) => index >= 0 && index < displayItems.Count ? displayItems[index] : null;

		public void BeginInit() => initDepth++;

		public void EndInit()
		{
			if (initDepth > 0)
				initDepth--;
			if (initDepth == 0)
				Refresh();
		}

		public void RefreshFilter() => Refresh();

		public void Refresh()
		{
			if (initDepth > 0)
			{
				refreshPending = true;
				return;
			}
			refreshPending = false;
			WatchItems();
			var items = (source?.Cast<object>() ?? Enumerable.Empty<object>()).ToList();
			if (filter != null)
				items = items.Where(i => filter(i)).ToList();
			items = Sort(items);
			if (DataPager.PageSize > 0)
				items = items.Skip(DataPager.PageIndex * DataPager.PageSize).Take(DataPager.PageSize).ToList();

			groups = GroupDescriptors.Count == 0 ? new List<GroupResult>() : MakeGroups(items, 0);
			var display = new List<object>();
			if (GroupDescriptors.Count == 0)
				display.AddRange(items);
			else
				foreach (var group in groups)
					AddGroup(display, group);
			displayItems = display;
			OnPropertyChanged(nameof(Groups));
			OnPropertyChanged(nameof(DisplayItems));
			DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			Source = null;
			foreach (var item in watchedItems)
				item.PropertyChanged -= OnItemPropertyChanged;
			watchedItems.Clear();
		}

		List<object> Sort(List<object> items)
		{
			if (SortDescriptors.Count == 0)
				return items;
			IOrderedEnumerable<object> ordered = null;
			foreach (var sort in SortDescriptors)
			{
				var comparer = sort.Comparer ?? new ValueComparer(sort.PropertyName);
				if (ordered == null)
					ordered = sort.Direction == ListSortDirection.Ascending ? items.OrderBy(i => i, comparer) : items.OrderByDescending(i => i, comparer);
				else
					ordered = sort.Direction == ListSortDirection.Ascending ? ordered.ThenBy(i => i, comparer) : ordered.ThenByDescending(i => i, comparer);
			}
			return ordered.ToList();
		}

		List<GroupResult> MakeGroups(IList<object> items, int level)
		{
			var descriptor = GroupDescriptors[level];
			Func<object, object> keyOf = descriptor.KeySelector ?? (item => GetPropertyValue(item, descriptor.PropertyName));
			var result = items
				.GroupBy(keyOf)
				.Select(g => new GroupResult { Key = g.Key, Level = level + 1, Items = g.ToList() })
				.ToList();
			if (descriptor.Comparer != null)
				result.Sort(descriptor.Comparer);
			else
			{
				var sortOnKey = SortDescriptors.FirstOrDefault(s => s.PropertyName == descriptor.PropertyName && descriptor.KeySelector == null);
				var keyComparer = new ValueComparer(null);
				result = sortOnKey?.Direction == ListSortDirection.Descending
					? result.OrderByDescending(g => g.Key, keyComparer).ToList()
					: result.OrderBy(g => g.Key, keyComparer).ToList();
			}
			if (level + 1 < GroupDescriptors.Count)
				foreach (var group in result)
					group.SubGroups = MakeGroups(group.Items, level + 1);
			return result;
		}

		static void AddGroup(List<object> display, GroupResult group)
		{
			display.Add(group);
			if (!group.IsExpand)
				return;
			if (group.SubGroups.Count > 0)
				foreach (var sub in group.SubGroups)
					AddGroup(display, sub);
			else
				display.AddRange(group.Items);
		}

		/// <summary>Value of a property or dotted path of an item; null where a step is missing.</summary>
		public static object GetPropertyValue(object item, string path)
		{
			if (string.IsNullOrEmpty(path))
				return item;
			var value = item;
			foreach (var part in path.Split('.'))
			{
				if (value == null)
					return null;
				var property = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
				if (property == null)
					return null;
				value = property.GetValue(value);
			}
			return value;
		}

		void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

		void WatchItems()
		{
			foreach (var item in watchedItems)
				item.PropertyChanged -= OnItemPropertyChanged;
			watchedItems.Clear();
			if (LiveDataUpdateMode != LiveDataUpdateMode.AllowDataShaping || source == null)
				return;
			foreach (var item in source.OfType<INotifyPropertyChanged>())
			{
				item.PropertyChanged += OnItemPropertyChanged;
				watchedItems.Add(item);
			}
		}

		void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (SortDescriptors.Any(s => s.PropertyName == e.PropertyName) || GroupDescriptors.Any(g => g.PropertyName == e.PropertyName || g.KeySelector != null) || filter != null)
				Refresh();
		}

		protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

		internal bool IsRefreshPending => refreshPending;

		/// <summary>Orders items by a property value: nulls first, then IComparable order, then text order.</summary>
		sealed class ValueComparer : IComparer<object>
		{
			readonly string path;

			public ValueComparer(string path)
			{
				this.path = path;
			}

			public int Compare(object x, object y)
			{
				var a = path == null ? x : GetPropertyValue(x, path);
				var b = path == null ? y : GetPropertyValue(y, path);
				if (a == null)
					return b == null ? 0 : -1;
				if (b == null)
					return 1;
				if (a is IComparable comparable && a.GetType() == b.GetType())
					return comparable.CompareTo(b);
				return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
			}
		}
	}

	/// <summary>Splits the display items into pages of PageSize items (0: one page).</summary>
	public class DataPager
	{
		public int PageSize { get; set; }

		public int PageIndex { get; set; }
	}
}
