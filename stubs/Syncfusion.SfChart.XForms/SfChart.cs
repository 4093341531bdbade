// Stand-in for Syncfusion.SfChart.XForms (paid, not served here): SfChart with axes, column series and colour
// models. A series reads its points from ItemsSource through XBindingPath/YBindingPath; the chart draws one
// bar per point, its height in proportion to the largest value, coloured from the colour model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
	public enum ChartColorPalette
	{
		Metro,
		Custom,
		Natural,
		Pineapple,
		TomatoSpectrum,
		RedChrome,
		PurpleChrome,
		BlueChrome,
		GreenChrome,
		Elite,
		SandyBeach,
		LightCandy,
		None
	}

	public class ChartColorCollection : List<Color>
	{
	}

	public class ChartGradientStop : BindableObject
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartGradientStop), Color.Default);
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

		public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(double), typeof(ChartGradientStop), 0d);
		public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }

	}

	public class ChartGradientStopCollection : ObservableCollection<ChartGradientStop>
	{
	}

	[ContentProperty(nameof(GradientStops))]
	public class ChartGradientColor : BindableObject
	{
		public static readonly BindableProperty StartPointProperty = BindableProperty.Create(nameof(StartPoint), typeof(Point), typeof(ChartGradientColor), new Point(0, 0));
		public Point StartPoint { get => (Point)GetValue(StartPointProperty); set => SetValue(StartPointProperty, value); }

		public static readonly BindableProperty EndPointProperty = BindableProperty.Create(nameof(EndPoint), typeof(Point), typeof(ChartGradientColor), new Point(0, 1));
		public Point EndPoint { get => (Point)GetValue(EndPointProperty); set => SetValue(EndPointProperty, value); }

		public static readonly BindableProperty GradientStopsProperty = BindableProperty.Create(nameof(GradientStops), typeof(ChartGradientStopCollection), typeof(ChartGradientColor), null);
		public ChartGradientStopCollection GradientStops { get => (ChartGradientStopCollection)GetValue(GradientStopsProperty); set => SetValue(GradientStopsProperty, value); }


		public ChartGradientColor()
		{
			GradientStops = new ChartGradientStopCollection();
		}

		public Brush ToBrush()
		{
			var stops = new GradientStopCollection();
			foreach (var stop in GradientStops.OrderBy(s => s.Offset))
				stops.Add(new GradientStop(stop.Color, (float)stop.Offset));
			return new LinearGradientBrush(stops, StartPoint, EndPoint);
		}
	}

	public class ChartGradientColorCollection : List<ChartGradientColor>
	{
	}

	public class ChartColorModel : BindableObject
	{
		static readonly Color[] MetroColors = { Color.FromHex("#00BDAE"), Color.FromHex("#404041"), Color.FromHex("#357CD2"), Color.FromHex("#E56590"), Color.FromHex("#F8B883") };
		static readonly Color[] TomatoColors = { Color.FromHex("#FF6347"), Color.FromHex("#FF7F50"), Color.FromHex("#FA8072"), Color.FromHex("#E9967A"), Color.FromHex("#F08080") };

		public static readonly BindableProperty PaletteProperty = BindableProperty.Create(nameof(Palette), typeof(ChartColorPalette), typeof(ChartColorModel), ChartColorPalette.Metro);
		public ChartColorPalette Palette { get => (ChartColorPalette)GetValue(PaletteProperty); set => SetValue(PaletteProperty, value); }

		public static readonly BindableProperty CustomBrushesProperty = BindableProperty.Create(nameof(CustomBrushes), typeof(IList<Color>), typeof(ChartColorModel), null);
		public IList<Color> CustomBrushes { get => (IList<Color>)GetValue(CustomBrushesProperty); set => SetValue(CustomBrushesProperty, value); }

		public static readonly BindableProperty CustomGradientColorsProperty = BindableProperty.Create(nameof(CustomGradientColors), typeof(ChartGradientColorCollection), typeof(ChartColorModel), null);
		public ChartGradientColorCollection CustomGradientColors { get => (ChartGradientColorCollection)GetValue(CustomGradientColorsProperty); set => SetValue(CustomGradientColorsProperty, value); }


		public ChartColorModel()
		{
			CustomBrushes = new ChartColorCollection();
			CustomGradientColors = new ChartGradientColorCollection();
		}

		/// <summary>Brush of the index-th bar: custom gradient, custom colour or palette colour, in that order.</summary>
		public Brush GetBrush(int index)
		{
			if (Palette == ChartColorPalette.Custom && CustomGradientColors?.Count > 0)
				return CustomGradientColors[index % CustomGradientColors.Count].ToBrush();
			if (Palette == ChartColorPalette.Custom && CustomBrushes?.Count > 0)
				return new SolidColorBrush(CustomBrushes[index % CustomBrushes.Count]);
			// Only Custom and TomatoSpectrum change the colours here, and every other palette,
			// None included, gives the same five-colour list; in Syncfusion each named palette has
			// its own set of colours.
			var colors = Palette == ChartColorPalette.TomatoSpectrum ? TomatoColors : MetroColors;
			return new SolidColorBrush(colors[index % colors.Length]);
		}
	}

	/// <summary>
	/// This stub draws no axis, and IsVisible and ShowMajorGridLines are never read, unlike
	/// Syncfusion, which renders axis labels and grid lines and can hide them.
	/// </summary>
	public abstract class ChartAxis : BindableObject
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartAxis), true);
		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

		public static readonly BindableProperty ShowMajorGridLinesProperty = BindableProperty.Create(nameof(ShowMajorGridLines), typeof(bool), typeof(ChartAxis), true);
		public bool ShowMajorGridLines { get => (bool)GetValue(ShowMajorGridLinesProperty); set => SetValue(ShowMajorGridLinesProperty, value); }

	}

	public class CategoryAxis : ChartAxis
	{
	}

	/// <summary>
	/// Draw never reads Minimum or Maximum in this stub, so bars always scale to the largest Y
	/// value, whereas Syncfusion takes the axis range from them.
	/// </summary>
	public class NumericalAxis : ChartAxis
	{
		public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis), null);
		public double? Minimum { get => (double?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

		public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis), null);
		public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

	}

	public class ChartDataPoint
	{
		public ChartDataPoint(object xValue, double yValue)
		{
			XValue = xValue;
			YValue = yValue;
		}

		public object XValue { get; }

		public double YValue { get; }
	}

	public abstract class ChartSeries : BindableObject
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null, propertyChanged: (b, o, n) => ((ChartSeries)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

		public static readonly BindableProperty XBindingPathProperty = BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries), null, propertyChanged: (b, o, n) => ((ChartSeries)b).OnSeriesChanged((string)o, (string)n));
		public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }

		public static readonly BindableProperty YBindingPathProperty = BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries), null, propertyChanged: (b, o, n) => ((ChartSeries)b).OnSeriesChanged((string)o, (string)n));
		public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }

		public static readonly BindableProperty ColorModelProperty = BindableProperty.Create(nameof(ColorModel), typeof(ChartColorModel), typeof(ChartSeries), null, propertyChanged: (b, o, n) => ((ChartSeries)b).OnSeriesChanged((ChartColorModel)o, (ChartColorModel)n));
		public ChartColorModel ColorModel { get => (ChartColorModel)GetValue(ColorModelProperty); set => SetValue(ColorModelProperty, value); }

		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default, propertyChanged: (b, o, n) => ((ChartSeries)b).OnSeriesChanged((Color)o, (Color)n));
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartSeries), true, propertyChanged: (b, o, n) => ((ChartSeries)b).OnSeriesChanged((bool)o, (bool)n));
		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }


		internal event EventHandler Changed;

		/// <summary>The points read from ItemsSource.</summary>
		public IList<ChartDataPoint> Points
		{
			get
			{
				var points = new List<ChartDataPoint>();
				foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
				{
					if (item is ChartDataPoint point)
					{
						points.Add(point);
						continue;
					}
					var x = Read(item, XBindingPath);
					var y = Read(item, YBindingPath);
					points.Add(new ChartDataPoint(x, y == null ? 0d : Convert.ToDouble(y)));
				}
				return points;
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (ColorModel != null)
				ColorModel.BindingContext = BindingContext;
		}

		static object Read(object item, string path) => string.IsNullOrEmpty(path) ? null : item?.GetType().GetProperty(path)?.GetValue(item);

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= OnCollectionChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += OnCollectionChanged;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Changed?.Invoke(this, EventArgs.Empty);

		void OnSeriesChanged<T>(T oldValue, T newValue) => Changed?.Invoke(this, EventArgs.Empty);
	}

	public class ColumnSeries : ChartSeries
	{
		/// <summary>
		/// CornerRadius and Spacing are stored but never used by Draw in this stub, unlike
		/// Syncfusion, which rounds and spaces the columns with them.
		/// </summary>
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(ColumnSeries), default(Thickness));
		public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(ColumnSeries), 0d);
		public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

	}

	public class ChartSeriesCollection : ObservableCollection<ChartSeries>
	{
	}

	[ContentProperty(nameof(Series))]
	public class SfChart : ContentView
	{
		public static readonly BindableProperty SeriesProperty = BindableProperty.Create(nameof(Series), typeof(ChartSeriesCollection), typeof(SfChart), null, propertyChanged: (b, o, n) => ((SfChart)b).OnSeriesCollectionChanged((ChartSeriesCollection)o, (ChartSeriesCollection)n));
		public ChartSeriesCollection Series { get => (ChartSeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }

		public static readonly BindableProperty PrimaryAxisProperty = BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: (b, o, n) => ((SfChart)b).OnLookChanged((ChartAxis)o, (ChartAxis)n));
		public ChartAxis PrimaryAxis { get => (ChartAxis)GetValue(PrimaryAxisProperty); set => SetValue(PrimaryAxisProperty, value); }

		public static readonly BindableProperty SecondaryAxisProperty = BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: (b, o, n) => ((SfChart)b).OnLookChanged((ChartAxis)o, (ChartAxis)n));
		public ChartAxis SecondaryAxis { get => (ChartAxis)GetValue(SecondaryAxisProperty); set => SetValue(SecondaryAxisProperty, value); }

		public static readonly BindableProperty ColorModelProperty = BindableProperty.Create(nameof(ColorModel), typeof(ChartColorModel), typeof(SfChart), null, propertyChanged: (b, o, n) => ((SfChart)b).OnLookChanged((ChartColorModel)o, (ChartColorModel)n));
		public ChartColorModel ColorModel { get => (ChartColorModel)GetValue(ColorModelProperty); set => SetValue(ColorModelProperty, value); }

		/// <summary>
		/// Setting a title only triggers a redraw, and this stub never displays it, unlike
		/// Syncfusion, which draws the title above the plot.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfChart), null, propertyChanged: (b, o, n) => ((SfChart)b).OnLookChanged((string)o, (string)n));
		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }


		public SfChart()
		{
			Series = new ChartSeriesCollection();
		}

		void OnSeriesCollectionChanged(ChartSeriesCollection oldValue, ChartSeriesCollection newValue)
		{
			if (oldValue != null)
				oldValue.CollectionChanged -= OnSeriesItemsChanged;
			if (newValue != null)
			{
				newValue.CollectionChanged += OnSeriesItemsChanged;
				foreach (var series in newValue)
					series.Changed += OnAnySeriesChanged;
			}
			Draw();
		}

		void OnSeriesItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (ChartSeries series in e.OldItems)
					series.Changed -= OnAnySeriesChanged;
			if (e.NewItems != null)
				foreach (ChartSeries series in e.NewItems)
				{
					series.BindingContext = BindingContext;
					series.Changed += OnAnySeriesChanged;
				}
			Draw();
		}

		void OnAnySeriesChanged(object sender, EventArgs e) => Draw();

		void OnLookChanged<T>(T oldValue, T newValue) => Draw();

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (var series in Series ?? new ChartSeriesCollection())
				series.BindingContext = BindingContext;
			if (ColorModel != null)
				ColorModel.BindingContext = BindingContext;
		}

		/// <summary>
		/// Draw rebuilds the whole content as one star-width column per point of every visible
		/// series, side by side in series order, with the x value as a label under each bar. A
		/// bar's share is YValue / max: 30 against a max of 120 gives a 0.75* empty row over a
		/// 0.25* filled one. Negative values clamp to an empty bar, and when the max is 0 or below
		/// every bar is empty, unlike Syncfusion, which plots against a numeric axis that can go
		/// below zero. Palette colours are indexed by the overall column, so a second series
		/// continues the palette where the first stopped.
		/// </summary>
		void Draw()
		{
			var bars = new Grid { ColumnSpacing = 4, RowSpacing = 0 };
			var points = (Series ?? new ChartSeriesCollection()).Where(s => s.IsVisible).SelectMany(s => s.Points.Select(p => (Series: s, Point: p))).ToList();
			var max = points.Count == 0 ? 0d : points.Max(p => p.Point.YValue);
			var column = 0;
			foreach (var (series, point) in points)
			{
				bars.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				var share = max <= 0 ? 0d : Math.Max(0d, point.YValue / max);
				var bar = new Grid { RowSpacing = 0 };
				bar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d - share, GridUnitType.Star) });
				bar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(share, GridUnitType.Star) });
				var model = series.ColorModel ?? ColorModel ?? new ChartColorModel();
				bar.Children.Add(new BoxView { Background = series.Color != Color.Default ? new SolidColorBrush(series.Color) : model.GetBrush(column) }, 0, 1);
				var label = new Label { Text = point.XValue?.ToString(), HorizontalTextAlignment = TextAlignment.Center, FontSize = 10 };
				var cell = new StackLayout { Spacing = 2, Children = { bar, label } };
				bar.VerticalOptions = LayoutOptions.FillAndExpand;
				bars.Children.Add(cell, column, 0);
				column++;
			}
			Content = bars;
		}
	}
}
