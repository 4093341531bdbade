// Stand-in for ZXing.Net.Mobile.Forms.ZXingDefaultOverlay (ZXing.Net.Mobile.Forms, not served here): a Grid
// laid over the scanner with a top text, a bottom text and an optional flash button raising FlashButtonClicked.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
	public class ZXingDefaultOverlay : Grid
	{
		public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

		readonly Label topLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start };
		readonly Label bottomLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End };
		readonly Button flashButton = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };

		public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), null, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).OnLookChanged((string)o, (string)n));
		public string TopText { get => (string)GetValue(TopTextProperty); set => SetValue(TopTextProperty, value); }

		public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), null, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).OnLookChanged((string)o, (string)n));
		public string BottomText { get => (string)GetValue(BottomTextProperty); set => SetValue(BottomTextProperty, value); }

		public static readonly BindableProperty TopTextColorProperty = BindableProperty.Create(nameof(TopTextColor), typeof(Color), typeof(ZXingDefaultOverlay), Color.White, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).OnLookChanged((Color)o, (Color)n));
		public Color TopTextColor { get => (Color)GetValue(TopTextColorProperty); set => SetValue(TopTextColorProperty, value); }

		public static readonly BindableProperty BottomTextColorProperty = BindableProperty.Create(nameof(BottomTextColor), typeof(Color), typeof(ZXingDefaultOverlay), Color.White, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).OnLookChanged((Color)o, (Color)n));
		public Color BottomTextColor { get => (Color)GetValue(BottomTextColorProperty); set => SetValue(BottomTextColorProperty, value); }

		public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).OnLookChanged((bool)o, (bool)n));
		public bool ShowFlashButton { get => (bool)GetValue(ShowFlashButtonProperty); set => SetValue(ShowFlashButtonProperty, value); }

		public static readonly BindableProperty FlashButtonTextProperty = BindableProperty.Create(nameof(FlashButtonText), typeof(string), typeof(ZXingDefaultOverlay), null, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).OnLookChanged((string)o, (string)n));
		public string FlashButtonText { get => (string)GetValue(FlashButtonTextProperty); set => SetValue(FlashButtonTextProperty, value); }


		public event FlashButtonClickedDelegate FlashButtonClicked;

		public ZXingDefaultOverlay()
		{
			InputTransparent = false;
			flashButton.Clicked += (s, e) => FlashButtonClicked?.Invoke(flashButton, e);
			// Only the two labels and the button are added, unlike ZXing.Net.Mobile's overlay,
			// which also lays shaded bands and a red line across the scan area.
			Children.Add(topLabel);
			Children.Add(bottomLabel);
			Children.Add(flashButton);
			Update();
		}

		void OnLookChanged<T>(T oldValue, T newValue) => Update();

		void Update()
		{
			topLabel.Text = TopText;
			topLabel.TextColor = TopTextColor;
			bottomLabel.Text = BottomText;
			bottomLabel.TextColor = BottomTextColor;
			flashButton.IsVisible = ShowFlashButton;
			if (!string.IsNullOrEmpty(FlashButtonText))
				flashButton.Text = FlashButtonText;
		}
	}
}
