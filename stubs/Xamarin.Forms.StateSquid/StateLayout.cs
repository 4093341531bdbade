// Stand-in for Xamarin.Forms.StateSquid (not served here): StateLayout's attached properties on any
// Layout<View>. Setting CurrentState to a state that has a StateView hides the layout's own children and shows
// that StateView (repeated RepeatCount times when it has a Template); None, Default or Content shows the own
// children again.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.Forms.StateSquid
{
	public enum State
	{
		None,
		Default,
		Content,
		Loading,
		Saving,
		Success,
		Error,
		Empty,
		Custom
	}

	public static class StateLayout
	{
		public static readonly BindableProperty StateViewsProperty = BindableProperty.CreateAttached("StateViews", typeof(IList<StateView>), typeof(StateLayout), null, defaultValueCreator: b => new ObservableCollection<StateView>());
		public static IList<StateView> GetStateViews(BindableObject view) => (IList<StateView>)view.GetValue(StateViewsProperty);
		public static void SetStateViews(BindableObject view, IList<StateView> value) => view.SetValue(StateViewsProperty, value);

		public static readonly BindableProperty CurrentStateProperty = BindableProperty.CreateAttached("CurrentState", typeof(State), typeof(StateLayout), State.None, propertyChanged: (b, o, n) => Apply(b));
		public static State GetCurrentState(BindableObject view) => (State)view.GetValue(CurrentStateProperty);
		public static void SetCurrentState(BindableObject view, State value) => view.SetValue(CurrentStateProperty, value);

		public static readonly BindableProperty CurrentCustomStateKeyProperty = BindableProperty.CreateAttached("CurrentCustomStateKey", typeof(string), typeof(StateLayout), null, propertyChanged: (b, o, n) => Apply(b));
		public static string GetCurrentCustomStateKey(BindableObject view) => (string)view.GetValue(CurrentCustomStateKeyProperty);
		public static void SetCurrentCustomStateKey(BindableObject view, string value) => view.SetValue(CurrentCustomStateKeyProperty, value);

		static readonly BindableProperty OwnChildrenProperty = BindableProperty.CreateAttached("OwnChildren", typeof(List<View>), typeof(StateLayout), null);

		static void Apply(BindableObject bindable)
		{
			if (!(bindable is Layout<View> layout))
				return;
			var own = (List<View>)layout.GetValue(OwnChildrenProperty);
			if (own == null)
			{
				own = layout.Children.ToList();
				layout.SetValue(OwnChildrenProperty, own);
			}
			var state = GetCurrentState(layout);
			var customKey = GetCurrentCustomStateKey(layout);
			var stateView = state == State.None || state == State.Default || state == State.Content
				? null
				: GetStateViews(layout).FirstOrDefault(v => v.StateKey == state && (state != State.Custom || v.CustomStateKey == customKey));

			layout.Children.Clear();
			if (stateView == null)
			{
				foreach (var child in own)
					layout.Children.Add(child);
				return;
			}
			if (stateView.Template != null)
			{
				var repeated = new StackLayout { Spacing = 0 };
				for (var i = 0; i < System.Math.Max(1, stateView.RepeatCount); i++)
					if (stateView.Template.CreateContent() is View copy)
						repeated.Children.Add(copy);
				stateView.Content = repeated;
			}
			Grid.SetRowSpan(stateView, System.Math.Max(1, (layout as Grid)?.RowDefinitions.Count ?? 1));
			Grid.SetColumnSpan(stateView, System.Math.Max(1, (layout as Grid)?.ColumnDefinitions.Count ?? 1));
			layout.Children.Add(stateView);
		}
	}

	public class StateView : ContentView
	{
		public static readonly BindableProperty StateKeyProperty = BindableProperty.Create(nameof(StateKey), typeof(State), typeof(StateView), State.None);
		public State StateKey { get => (State)GetValue(StateKeyProperty); set => SetValue(StateKeyProperty, value); }

		public static readonly BindableProperty CustomStateKeyProperty = BindableProperty.Create(nameof(CustomStateKey), typeof(string), typeof(StateView), null);
		public string CustomStateKey { get => (string)GetValue(CustomStateKeyProperty); set => SetValue(CustomStateKeyProperty, value); }

		public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(StateView), 1);
		public int RepeatCount { get => (int)GetValue(RepeatCountProperty); set => SetValue(RepeatCountProperty, value); }

		public static readonly BindableProperty TemplateProperty = BindableProperty.Create(nameof(Template), typeof(DataTemplate), typeof(StateView), null);
		public DataTemplate Template { get => (DataTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }

	}

	/// <summary>A grey placeholder block shown while content loads.</summary>
	public class SkeletonView : BoxView
	{
		public SkeletonView()
		{
			Color = Color.FromRgb(0xE0, 0xE0, 0xE0);
		}
	}
}
