// Stand-in for Syncfusion.XForms.Graphics (Syncfusion.Core.XForms, paid, not served here):
// gradient brushes as bindable objects holding their stops; Build() turns them into Xamarin.Forms brushes.
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
	public class SfGradientStop : BindableObject
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SfGradientStop), Color.Default);
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

		public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(double), typeof(SfGradientStop), 0d);
		public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }

	}

	[ContentProperty(nameof(GradientStops))]
	public abstract class SfGradientBrush : BindableObject
	{
		public static readonly BindableProperty GradientStopsProperty = BindableProperty.Create(nameof(GradientStops), typeof(ObservableCollection<SfGradientStop>), typeof(SfGradientBrush), null);
		public ObservableCollection<SfGradientStop> GradientStops { get => (ObservableCollection<SfGradientStop>)GetValue(GradientStopsProperty); set => SetValue(GradientStopsProperty, value); }


		protected SfGradientBrush()
		{
			GradientStops = new ObservableCollection<SfGradientStop>();
		}

		/// <summary>The same gradient as a Xamarin.Forms brush.</summary>
		public abstract GradientBrush ToBrush();

		protected GradientStopCollection ToStops()
		{
			var stops = new GradientStopCollection();
			foreach (var stop in GradientStops.OrderBy(s => s.Offset))
				stops.Add(new GradientStop(stop.Color, (float)stop.Offset));
			return stops;
		}
	}

	public class SfLinearGradientBrush : SfGradientBrush
	{
		public static readonly BindableProperty StartPointProperty = BindableProperty.Create(nameof(StartPoint), typeof(Point), typeof(SfLinearGradientBrush), new Point(0, 0));
		public Point StartPoint { get => (Point)GetValue(StartPointProperty); set => SetValue(StartPointProperty, value); }

		public static readonly BindableProperty EndPointProperty = BindableProperty.Create(nameof(EndPoint), typeof(Point), typeof(SfLinearGradientBrush), new Point(1, 0));
		public Point EndPoint { get => (Point)GetValue(EndPointProperty); set => SetValue(EndPointProperty, value); }


		public override GradientBrush ToBrush() => new LinearGradientBrush(ToStops(), StartPoint, EndPoint);
	}

	public class SfRadialGradientBrush : SfGradientBrush
	{
		public static readonly BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(Point), typeof(SfRadialGradientBrush), new Point(0.5, 0.5));
		public Point Center { get => (Point)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }

		public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(double), typeof(SfRadialGradientBrush), 0.5d);
		public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }


		public override GradientBrush ToBrush() => new RadialGradientBrush(ToStops(), Center, Radius);
	}
}
