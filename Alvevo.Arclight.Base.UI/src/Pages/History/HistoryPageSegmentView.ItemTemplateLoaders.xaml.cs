/*
 * Supplies the row content for the history segment's list: each nested template class builds a
 * fresh item view per call, and the binding getter class reads order item fields for bindings.
 * Each getter pairs a value with a flag telling whether the item was present, and each Source
 * method hands back the item unchanged. The load-more template also binds its visibility and
 * resolves its color by searching resources from the parentValues entries out to the application.
 * The parentValues and root fields are not assigned here, so the creator of a template must fill
 * them before a lookup that depends on them runs.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.UI.Pages.History.Templates;
using Alvevo.Arclight.Base.UI.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
	public partial class HistoryPageSegmentView : BaseSimpleContentView
	{
		/// <summary>
		/// Every getter has one shape: on a non-null item it returns the property and true; on null
		/// it returns default, which is (null, false) for text or (false, false) for flags, so a
		/// caller can tell a missing item from a real null or false value.
		/// </summary>
		private sealed class OrderItemBindingGetters
		{
			private static (string, bool) GetDateText(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.DateText, true);
				}
				return default((string, bool));
			}

			/// <summary>
			/// Returns the same item it was given, null included; every other Source method in this
			/// class does the same.
			/// </summary>
			private static object GetDateTextSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetIdText(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.IdText, true);
				}
				return default((string, bool));
			}

			private static object GetIdTextSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetSecondDateText(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.DateText, true);
				}
				return default((string, bool));
			}

			private static object GetSecondDateTextSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			/// <summary>
			/// For an item whose IsCustomerTextVisible is false the result is (false, true), unlike
			/// the (false, false) of a null item, so the second value, not the first, marks
			/// success.
			/// </summary>
			private static (bool, bool) GetIsCustomerTextVisible(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.IsCustomerTextVisible, true);
				}
				return default((bool, bool));
			}

			private static object GetIsCustomerTextVisibleSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetCustomerText(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.CustomerText, true);
				}
				return default((string, bool));
			}

			private static object GetCustomerTextSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (bool, bool) GetIsCustomerPhoneVisible(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.IsCustomerPhoneVisible, true);
				}
				return default((bool, bool));
			}

			private static object GetIsCustomerPhoneVisibleSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetCustomerPhone(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.CustomerPhone, true);
				}
				return default((string, bool));
			}

			private static object GetCustomerPhoneSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetStatus(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.Status, true);
				}
				return default((string, bool));
			}

			private static object GetStatusSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetTotalText(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.TotalText, true);
				}
				return default((string, bool));
			}

			private static object GetTotalTextSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (bool, bool) GetIsExpiredDateVisible(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.IsExpiredDateVisible, true);
				}
				return default((bool, bool));
			}

			private static object GetIsExpiredDateVisibleSource(HistoryOrderItemViewModel item)
			{
				return item;
			}

			private static (string, bool) GetExpiredDateText(HistoryOrderItemViewModel item)
			{
				if (item != null)
				{
					return (item.ExpiredDateText, true);
				}
				return default((string, bool));
			}

			private static object GetExpiredDateTextSource(HistoryOrderItemViewModel item)
			{
				return item;
			}
		}

		private sealed class OrderItemTemplate
		{
			/// <summary>
			/// Not read within this class.
			/// </summary>
			internal object[] parentValues;

			internal HistoryPageSegmentView root;

			public OrderItemTemplate()
			{
			}

			/// <summary>
			/// Returns a new HistoryOrderItemView on every call, so rows never share a view; the
			/// fresh NameScope keeps names registered inside the row from clashing with names in
			/// the page or in other rows.
			/// </summary>
			internal object LoadDataTemplate()
			{
				HistoryOrderItemView historyOrderItemView = new HistoryOrderItemView();
				NameScope.SetNameScope(historyOrderItemView, new NameScope());
				return historyOrderItemView;
			}
		}

		private sealed class DocumentSelectionItemTemplate
		{
			internal object[] parentValues;

			internal HistoryPageSegmentView root;

			public DocumentSelectionItemTemplate()
			{
			}

			/// <summary>
			/// Same pattern as OrderItemTemplate: a new view with its own NameScope on each call.
			/// </summary>
			internal object LoadDataTemplate()
			{
				HistoryDocumentSelectionItemView historyDocumentSelectionItemView = new HistoryDocumentSelectionItemView();
				NameScope.SetNameScope(historyDocumentSelectionItemView, new NameScope());
				return historyDocumentSelectionItemView;
			}
		}

		private sealed class StockEventItemTemplate
		{
			internal object[] parentValues;

			internal HistoryPageSegmentView root;

			public StockEventItemTemplate()
			{
			}

			/// <summary>
			/// A new stock event view with its own NameScope on each call.
			/// </summary>
			internal object LoadDataTemplate()
			{
				HistoryStockEventItemView historyStockEventItemView = new HistoryStockEventItemView();
				NameScope.SetNameScope(historyStockEventItemView, new NameScope());
				return historyStockEventItemView;
			}
		}

		private sealed class TaskItemTemplate
		{
			internal object[] parentValues;

			internal HistoryPageSegmentView root;

			public TaskItemTemplate()
			{
			}

			/// <summary>
			/// A new task view with its own NameScope on each call.
			/// </summary>
			internal object LoadDataTemplate()
			{
				HistoryTaskItemView historyTaskItemView = new HistoryTaskItemView();
				NameScope.SetNameScope(historyTaskItemView, new NameScope());
				return historyTaskItemView;
			}
		}

		private sealed class LoadMoreTemplate
		{
			internal object[] parentValues;

			internal HistoryPageSegmentView root;

			public LoadMoreTemplate()
			{
			}

			internal object LoadDataTemplate()
			{
				LoadMoreIndicator loadMoreIndicator = new LoadMoreIndicator();
				NameScope.SetNameScope(loadMoreIndicator, new NameScope());
				// The spinner is left running, so whether it is seen depends on the visibility
				// binding below.
				loadMoreIndicator.IsRunning = true;
				// The path is resolved against the BindingContext the indicator inherits, so it
				// follows whichever object carries IsLoadMoreVisible rather than a fixed source.
				loadMoreIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoadMoreVisible"));
				// Throws KeyNotFoundException if the key is found nowhere, and the cast throws
				// InvalidCastException if the found resource is not a Color.
				loadMoreIndicator.Color = (Color)FindStaticResource("ArcLightBlue");
				return loadMoreIndicator;
			}

			/// <summary>
			/// Searches each parentValues entry from first to last and takes the first
			/// VisualElement whose Resources holds the key, passing over other entries and ones
			/// with null Resources; only then the application's Resources. If both parentValues[1]
			/// and the application define the key, parentValues[1] wins.
			/// </summary>
			private object FindStaticResource(string key)
			{
				foreach (object parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
					{
						return value;
					}
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
				{
					return appValue;
				}
				throw new KeyNotFoundException("StaticResource not found for key " + key);
			}
		}

		private sealed partial class AdditionalTemplate
		{
			/// <summary>
			/// Not set by the constructor; stays null until the code that creates the template
			/// assigns it.
			/// </summary>
			internal object[] parentValues;

			internal HistoryPageSegmentView root;

			public AdditionalTemplate()
			{
			}
		}
	}
}
