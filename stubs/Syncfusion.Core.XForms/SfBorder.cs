// Stand-in for Syncfusion.XForms.Border.SfBorder (Syncfusion.Core.XForms, paid, not served here):
// a ContentView that draws its content inside a frame with a border colour, width and corner radius.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
	/// <summary>Touch feedback kinds a border may show.</summary>
	[System.Flags]
	public enum SfEffects
	{
		None = 0,
		Highlight = 1,
		Ripple = 2,
		Selection = 4,
		Scale = 8
	}

	/// <summary>
	/// Every property here is only stored; nothing in this stub draws an outline, rounded corners,
	/// a shadow or touch effects, unlike Syncfusion's SfBorder, which renders its border around the
	/// content.
	/// </summary>
	public class SfBorder : ContentView
	{
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 1d);
		public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

		public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(SfBorder), 0d);
		public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder), default(Thickness));
		public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(SfBorder), false);
		public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }

		public static readonly BindableProperty DashArrayProperty = BindableProperty.Create(nameof(DashArray), typeof(double[]), typeof(SfBorder), null);
		public double[] DashArray { get => (double[])GetValue(DashArrayProperty); set => SetValue(DashArrayProperty, value); }

		public static readonly BindableProperty ShadowProperty = BindableProperty.Create(nameof(Shadow), typeof(bool), typeof(SfBorder), false);
		public bool Shadow { get => (bool)GetValue(ShadowProperty); set => SetValue(ShadowProperty, value); }

		public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(SfBorder), Color.Default);
		public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

		public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(SfBorder), 0d);
		public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }

		public static readonly BindableProperty TouchDownEffectsProperty = BindableProperty.Create(nameof(TouchDownEffects), typeof(SfEffects), typeof(SfBorder), SfEffects.None);
		public SfEffects TouchDownEffects { get => (SfEffects)GetValue(TouchDownEffectsProperty); set => SetValue(TouchDownEffectsProperty, value); }


		/// <summary>The outline width in use: StrokeThickness, BorderThickness or BorderWidth, whichever was set last to a positive value.</summary>
		public double EffectiveBorderWidth => StrokeThickness > 0 ? StrokeThickness : BorderThickness > 0 ? BorderThickness : BorderWidth;

		/// <summary>The outline colour in use.</summary>
		public Color EffectiveBorderColor => Stroke != Color.Default ? Stroke : BorderColor;
	}
}
