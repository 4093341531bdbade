// Stand-in for Syncfusion.XForms.BadgeView (Syncfusion.SfBadgeView.XForms, paid, not served here):
// SfBadgeView (a Grid) shows its Content with a small label carrying BadgeText over its corner, styled by BadgeSettings.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
	public enum BadgeType
	{
		Dark,
		Error,
		Info,
		Light,
		None,
		Primary,
		Secondary,
		Success,
		Warning
	}

	public enum BadgeAnimation
	{
		None,
		Scale
	}

	public enum BadgePosition
	{
		TopRight,
		TopLeft,
		BottomRight,
		BottomLeft
	}

	public enum BadgeIcon
	{
		None,
		Add,
		Available,
		Away,
		Busy,
		Delete,
		Dot,
		Prohibit1,
		Prohibit2
	}

	public class BadgeSetting : BindableObject
	{
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(BadgeSetting), Color.Default);
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BadgeSetting), Color.White);
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

		public static readonly BindableProperty BadgeTypeProperty = BindableProperty.Create(nameof(BadgeType), typeof(BadgeType), typeof(BadgeSetting), BadgeType.Primary);
		public BadgeType BadgeType { get => (BadgeType)GetValue(BadgeTypeProperty); set => SetValue(BadgeTypeProperty, value); }

		public static readonly BindableProperty BadgeAnimationProperty = BindableProperty.Create(nameof(BadgeAnimation), typeof(BadgeAnimation), typeof(BadgeSetting), BadgeAnimation.Scale);
		public BadgeAnimation BadgeAnimation { get => (BadgeAnimation)GetValue(BadgeAnimationProperty); set => SetValue(BadgeAnimationProperty, value); }

		public static readonly BindableProperty BadgePositionProperty = BindableProperty.Create(nameof(BadgePosition), typeof(BadgePosition), typeof(BadgeSetting), BadgePosition.TopRight);
		public BadgePosition BadgePosition { get => (BadgePosition)GetValue(BadgePositionProperty); set => SetValue(BadgePositionProperty, value); }

		public static readonly BindableProperty BadgeIconProperty = BindableProperty.Create(nameof(BadgeIcon), typeof(BadgeIcon), typeof(BadgeSetting), BadgeIcon.None);
		public BadgeIcon BadgeIcon { get => (BadgeIcon)GetValue(BadgeIconProperty); set => SetValue(BadgeIconProperty, value); }

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(BadgeSetting), null);
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeSetting), 12d);
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

		public static readonly BindableProperty TextPaddingProperty = BindableProperty.Create(nameof(TextPadding), typeof(Thickness), typeof(BadgeSetting), default(Thickness));
		public Thickness TextPadding { get => (Thickness)GetValue(TextPaddingProperty); set => SetValue(TextPaddingProperty, value); }

		public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(Point), typeof(BadgeSetting), default(Point));
		public Point Offset { get => (Point)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(BadgeSetting), -1d);
		public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

	}

	[ContentProperty(nameof(Content))]
	public class SfBadgeView : Grid
	{
		readonly ContentView contentHost = new ContentView();
		readonly Label badge = new Label { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };

		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfBadgeView), null, propertyChanged: (b, o, n) => ((SfBadgeView)b).OnContentChanged((View)o, (View)n));
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView), null, propertyChanged: (b, o, n) => ((SfBadgeView)b).OnBadgeChanged((string)o, (string)n));
		public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }

		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(int), typeof(SfBadgeView), 0, propertyChanged: (b, o, n) => ((SfBadgeView)b).OnValueChanged((int)o, (int)n));
		public int Value { get => (int)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

		public static readonly BindableProperty BadgeSettingsProperty = BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView), null, propertyChanged: (b, o, n) => ((SfBadgeView)b).OnSettingsChanged((BadgeSetting)o, (BadgeSetting)n));
		public BadgeSetting BadgeSettings { get => (BadgeSetting)GetValue(BadgeSettingsProperty); set => SetValue(BadgeSettingsProperty, value); }


		public SfBadgeView()
		{
			Children.Add(contentHost);
			Children.Add(badge);
			BadgeSettings = new BadgeSetting();
		}

		void OnContentChanged(View oldValue, View newValue) => contentHost.Content = newValue;

		void OnSettingsChanged(BadgeSetting oldValue, BadgeSetting newValue)
		{
			if (oldValue != null)
				oldValue.PropertyChanged -= OnSettingChanged;
			if (newValue != null)
				newValue.PropertyChanged += OnSettingChanged;
			UpdateBadge();
		}

		void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => UpdateBadge();

		void OnBadgeChanged(string oldValue, string newValue) => UpdateBadge();

		/// <summary>A count set as Value is shown as the badge text.</summary>
		void OnValueChanged(int oldValue, int newValue) => BadgeText = newValue.ToString();

		/// <summary>
		/// BadgeType, BadgeAnimation and CornerRadius are never read here. The badge therefore
		/// keeps the BackgroundColor set in BadgeSettings, has square corners and appears without
		/// animation. In Syncfusion, by contrast, BadgeType picks a preset colour and Scale
		/// animates the badge. A BadgeIcon other than None only makes the badge visible, and no
		/// icon is drawn.
		/// </summary>
		void UpdateBadge()
		{
			var settings = BadgeSettings ?? new BadgeSetting();
			badge.Text = BadgeText;
			badge.IsVisible = !string.IsNullOrEmpty(BadgeText) || settings.BadgeIcon != BadgeIcon.None;
			badge.BackgroundColor = settings.BackgroundColor;
			badge.TextColor = settings.TextColor;
			badge.FontFamily = settings.FontFamily;
			badge.FontSize = settings.FontSize;
			badge.Padding = settings.TextPadding;
			badge.HorizontalOptions = settings.BadgePosition == BadgePosition.TopLeft || settings.BadgePosition == BadgePosition.BottomLeft ? LayoutOptions.Start : LayoutOptions.End;
			badge.VerticalOptions = settings.BadgePosition == BadgePosition.BottomLeft || settings.BadgePosition == BadgePosition.BottomRight ? LayoutOptions.End : LayoutOptions.Start;
			badge.TranslationX = settings.Offset.X;
			badge.TranslationY = settings.Offset.Y;
		}
	}
}
