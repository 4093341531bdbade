// Stand-in for Syncfusion.XForms.ProgressBar (Syncfusion.SfProgressBar.XForms, paid, not served here):
// progress bars as ContentViews drawing a track and the filled part for Progress between Minimum and Maximum.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
	/// <summary>
	/// Fraction maps Progress onto 0 to 1 across Minimum to Maximum, and each subclass redraws from
	/// it in UpdateBar whenever progress or a look property changes. ProgressCompleted fires only
	/// when Progress rises from below Maximum to Maximum or above.
	/// </summary>
	public class ProgressValueEventArgs : EventArgs
	{
		public double Progress { get; internal set; }
	}

	public abstract class ProgressBarBase : ContentView
	{
		public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBarBase), 0d, propertyChanged: (b, o, n) => ((ProgressBarBase)b).OnProgressChanged((double)o, (double)n));
		public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }

		public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(ProgressBarBase), 0d, propertyChanged: (b, o, n) => ((ProgressBarBase)b).OnLookChanged((double)o, (double)n));
		public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

		public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(ProgressBarBase), 100d, propertyChanged: (b, o, n) => ((ProgressBarBase)b).OnLookChanged((double)o, (double)n));
		public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

		public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBarBase), Color.Default, propertyChanged: (b, o, n) => ((ProgressBarBase)b).OnLookChanged((Color)o, (Color)n));
		public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }

		public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(ProgressBarBase), Color.Default, propertyChanged: (b, o, n) => ((ProgressBarBase)b).OnLookChanged((Color)o, (Color)n));
		public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

		public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(ProgressBarBase), false, propertyChanged: (b, o, n) => ((ProgressBarBase)b).OnLookChanged((bool)o, (bool)n));
		public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }

		/// <summary>
		/// Nothing reads AnimationDuration, so in this stub the bar jumps straight to the new
		/// progress instead of animating as Syncfusion's bars do.
		/// </summary>
		public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(ProgressBarBase), 1000d);
		public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }


		public event EventHandler<ProgressValueEventArgs> ValueChanged;
		public event EventHandler<ProgressValueEventArgs> ProgressCompleted;

		/// <summary>Share of the bar that is filled, 0 to 1.</summary>
		public double Fraction
		{
			get
			{
				// In indeterminate mode this stub shows a full, still bar rather than Syncfusion's
				// moving indicator.
				if (IsIndeterminate)
					return 1d;
				var range = Maximum - Minimum;
				if (range <= 0)
					return 0d;
				return Math.Max(0d, Math.Min(1d, (Progress - Minimum) / range));
			}
		}

		void OnProgressChanged(double oldValue, double newValue)
		{
			UpdateBar();
			ValueChanged?.Invoke(this, new ProgressValueEventArgs { Progress = newValue });
			if (newValue >= Maximum && oldValue < Maximum)
				ProgressCompleted?.Invoke(this, new ProgressValueEventArgs { Progress = newValue });
		}

		protected void OnLookChanged<T>(T oldValue, T newValue) => UpdateBar();

		protected abstract void UpdateBar();
	}

	public class SfLinearProgressBar : ProgressBarBase
	{
		readonly AbsoluteLayout bar = new AbsoluteLayout();
		readonly BoxView track = new BoxView();
		readonly BoxView fill = new BoxView();

		public static readonly BindableProperty TrackHeightProperty = BindableProperty.Create(nameof(TrackHeight), typeof(double), typeof(SfLinearProgressBar), 5d, propertyChanged: (b, o, n) => ((SfLinearProgressBar)b).OnLookChanged((double)o, (double)n));
		public double TrackHeight { get => (double)GetValue(TrackHeightProperty); set => SetValue(TrackHeightProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfLinearProgressBar), 0d, propertyChanged: (b, o, n) => ((SfLinearProgressBar)b).OnLookChanged((double)o, (double)n));
		public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }


		public SfLinearProgressBar()
		{
			AbsoluteLayout.SetLayoutFlags(track, Xamarin.Forms.AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(track, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(fill, Xamarin.Forms.AbsoluteLayoutFlags.All);
			bar.Children.Add(track);
			bar.Children.Add(fill);
			Content = bar;
			UpdateBar();
		}

		protected override void UpdateBar()
		{
			bar.HeightRequest = TrackHeight;
			track.Color = TrackColor;
			fill.Color = ProgressColor;
			track.CornerRadius = fill.CornerRadius = CornerRadius;
			AbsoluteLayout.SetLayoutBounds(fill, new Rectangle(0, 0, Fraction, 1));
		}
	}

	/// <summary>
	/// Unlike Syncfusion's circular bar, which draws a ring arc, this stub shows only a percentage
	/// label in ProgressColor.
	/// </summary>
	public class SfCircularProgressBar : ProgressBarBase
	{
		readonly Label percentLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

		public SfCircularProgressBar()
		{
			Content = percentLabel;
			UpdateBar();
		}

		protected override void UpdateBar()
		{
			percentLabel.Text = IsIndeterminate ? string.Empty : $"{Math.Round(Fraction * 100)}%";
			percentLabel.TextColor = ProgressColor;
		}
	}
}
