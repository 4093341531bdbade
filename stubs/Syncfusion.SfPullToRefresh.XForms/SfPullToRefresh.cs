// Stand-in for Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh (Syncfusion.SfPullToRefresh.XForms, paid,
// not served here): a ContentView around PullableContent; pulling down past PullingThreshold at the top
// starts a refresh - IsRefreshing turns true, Refreshing is raised and RefreshCommand runs; when the host
// sets IsRefreshing back to false, Refreshed is raised.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
	/// <summary>
	/// A downward pan past PullingThreshold, or a call to StartRefreshing, sets IsRefreshing. Its
	/// change handler raises Refreshing, runs RefreshCommand, and clears the flag at once if a
	/// handler set Refreshed; clearing it raises Refreshed.
	/// </summary>
	public enum TransitionType
	{
		Push,
		SlideOnTop
	}

	public class RefreshingEventArgs : EventArgs
	{
		public bool Refreshed { get; set; }
	}

	[ContentProperty(nameof(PullableContent))]
	public class SfPullToRefresh : ContentView
	{
		public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null, propertyChanged: (b, o, n) => ((SfPullToRefresh)b).OnPullableContentChanged((View)o, (View)n));
		public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }

		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfPullToRefresh)b).OnIsRefreshingChanged((bool)o, (bool)n));
		public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(SfPullToRefresh), null);
		public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

		public static readonly BindableProperty RefreshCommandParameterProperty = BindableProperty.Create(nameof(RefreshCommandParameter), typeof(object), typeof(SfPullToRefresh), null);
		public object RefreshCommandParameter { get => (object)GetValue(RefreshCommandParameterProperty); set => SetValue(RefreshCommandParameterProperty, value); }

		public static readonly BindableProperty PullingThresholdProperty = BindableProperty.Create(nameof(PullingThreshold), typeof(double), typeof(SfPullToRefresh), 200d);
		public double PullingThreshold { get => (double)GetValue(PullingThresholdProperty); set => SetValue(PullingThresholdProperty, value); }

		public static readonly BindableProperty RefreshContentHeightProperty = BindableProperty.Create(nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 48d);
		public double RefreshContentHeight { get => (double)GetValue(RefreshContentHeightProperty); set => SetValue(RefreshContentHeightProperty, value); }

		public static readonly BindableProperty RefreshContentWidthProperty = BindableProperty.Create(nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 48d);
		public double RefreshContentWidth { get => (double)GetValue(RefreshContentWidthProperty); set => SetValue(RefreshContentWidthProperty, value); }

		public static readonly BindableProperty ProgressBackgroundColorProperty = BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);
		public Color ProgressBackgroundColor { get => (Color)GetValue(ProgressBackgroundColorProperty); set => SetValue(ProgressBackgroundColorProperty, value); }

		public static readonly BindableProperty ProgressStrokeColorProperty = BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);
		public Color ProgressStrokeColor { get => (Color)GetValue(ProgressStrokeColorProperty); set => SetValue(ProgressStrokeColorProperty, value); }

		/// <summary>
		/// TransitionMode, the progress colours and the refresh content size are stored but unused,
		/// because this stub draws no refresh indicator, while Syncfusion's control shows a
		/// progress circle as the content is pulled.
		/// </summary>
		public static readonly BindableProperty TransitionModeProperty = BindableProperty.Create(nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.SlideOnTop);
		public TransitionType TransitionMode { get => (TransitionType)GetValue(TransitionModeProperty); set => SetValue(TransitionModeProperty, value); }


		public event EventHandler<RefreshingEventArgs> Refreshing;
		public event EventHandler Refreshed;

		public SfPullToRefresh()
		{
			var pan = new PanGestureRecognizer();
			pan.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add(pan);
		}

		/// <summary>What a completed pull does.</summary>
		public void StartRefreshing()
		{
			if (IsRefreshing)
				return;
			IsRefreshing = true;
		}

		public void EndRefreshing() => IsRefreshing = false;

		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			// The code does not check that the content is scrolled to its top, and the content
			// does not move with the pull.
			if (e.StatusType == GestureStatus.Running && e.TotalY >= PullingThreshold && IsEnabled)
				StartRefreshing();
		}

		void OnPullableContentChanged(View oldValue, View newValue) => Content = newValue;

		void OnIsRefreshingChanged(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				var args = new RefreshingEventArgs();
				Refreshing?.Invoke(this, args);
				if (RefreshCommand != null && RefreshCommand.CanExecute(RefreshCommandParameter))
					RefreshCommand.Execute(RefreshCommandParameter);
				if (args.Refreshed)
					IsRefreshing = false;
			}
			else if (oldValue)
				Refreshed?.Invoke(this, EventArgs.Empty);
		}
	}
}
