// Stand-in for Syncfusion.XForms.TextInputLayout.SfTextInputLayout (Syncfusion.Core.XForms, paid, not served here):
// a ContentView laying out a hint above a leading view, the input view and a trailing view, with an optional
// character count under it.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
	public enum ViewPosition
	{
		Inside,
		Outside
	}

	public enum ContainerType
	{
		Filled,
		Outlined,
		None
	}

	[ContentProperty(nameof(InputView))]
	public class SfTextInputLayout : ContentView
	{
		readonly Label hintLabel = new Label { FontSize = 12 };
		readonly Label countLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.End };
		readonly Label helperLabel = new Label { FontSize = 12 };

		public static readonly BindableProperty InputViewProperty = BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnViewsChanged((View)o, (View)n));
		public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }

		public static readonly BindableProperty LeadingViewProperty = BindableProperty.Create(nameof(LeadingView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnViewsChanged((View)o, (View)n));
		public View LeadingView { get => (View)GetValue(LeadingViewProperty); set => SetValue(LeadingViewProperty, value); }

		public static readonly BindableProperty TrailingViewProperty = BindableProperty.Create(nameof(TrailingView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnViewsChanged((View)o, (View)n));
		public View TrailingView { get => (View)GetValue(TrailingViewProperty); set => SetValue(TrailingViewProperty, value); }

		public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnTextsChanged((string)o, (string)n));
		public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }

		public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnTextsChanged((string)o, (string)n));
		public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }

		/// <summary>
		/// ContainerBackgroundColor, ContainerType, InputViewPadding, OutlineCornerRadius, the
		/// focused and unfocused colours and stroke widths, and the leading and trailing view
		/// positions are stored but never read by this stub. Syncfusion's SfTextInputLayout draws a
		/// filled or outlined container and recolours it on focus.
		/// </summary>
		public static readonly BindableProperty ContainerBackgroundColorProperty = BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
		public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }

		public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
		public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }

		public static readonly BindableProperty InputViewPaddingProperty = BindableProperty.Create(nameof(InputViewPadding), typeof(Thickness), typeof(SfTextInputLayout), default(Thickness));
		public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }

		public static readonly BindableProperty OutlineCornerRadiusProperty = BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 0d);
		public double OutlineCornerRadius { get => (double)GetValue(OutlineCornerRadiusProperty); set => SetValue(OutlineCornerRadiusProperty, value); }

		public static readonly BindableProperty ShowCharCountProperty = BindableProperty.Create(nameof(ShowCharCount), typeof(bool), typeof(SfTextInputLayout), false, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnFlagsChanged((bool)o, (bool)n));
		public bool ShowCharCount { get => (bool)GetValue(ShowCharCountProperty); set => SetValue(ShowCharCountProperty, value); }

		public static readonly BindableProperty ShowHelperTextProperty = BindableProperty.Create(nameof(ShowHelperText), typeof(bool), typeof(SfTextInputLayout), true, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnFlagsChanged((bool)o, (bool)n));
		public bool ShowHelperText { get => (bool)GetValue(ShowHelperTextProperty); set => SetValue(ShowHelperTextProperty, value); }

		public static readonly BindableProperty ShowHintProperty = BindableProperty.Create(nameof(ShowHint), typeof(bool), typeof(SfTextInputLayout), true, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnFlagsChanged((bool)o, (bool)n));
		public bool ShowHint { get => (bool)GetValue(ShowHintProperty); set => SetValue(ShowHintProperty, value); }

		public static readonly BindableProperty CharMaxLengthProperty = BindableProperty.Create(nameof(CharMaxLength), typeof(int), typeof(SfTextInputLayout), int.MaxValue);
		public int CharMaxLength { get => (int)GetValue(CharMaxLengthProperty); set => SetValue(CharMaxLengthProperty, value); }

		public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
		public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }

		public static readonly BindableProperty UnfocusedColorProperty = BindableProperty.Create(nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
		public Color UnfocusedColor { get => (Color)GetValue(UnfocusedColorProperty); set => SetValue(UnfocusedColorProperty, value); }

		public static readonly BindableProperty FocusedStrokeWidthProperty = BindableProperty.Create(nameof(FocusedStrokeWidth), typeof(double), typeof(SfTextInputLayout), 2d);
		public double FocusedStrokeWidth { get => (double)GetValue(FocusedStrokeWidthProperty); set => SetValue(FocusedStrokeWidthProperty, value); }

		public static readonly BindableProperty UnfocusedStrokeWidthProperty = BindableProperty.Create(nameof(UnfocusedStrokeWidth), typeof(double), typeof(SfTextInputLayout), 1d);
		public double UnfocusedStrokeWidth { get => (double)GetValue(UnfocusedStrokeWidthProperty); set => SetValue(UnfocusedStrokeWidthProperty, value); }

		public static readonly BindableProperty ReserveSpaceForAssistiveLabelsProperty = BindableProperty.Create(nameof(ReserveSpaceForAssistiveLabels), typeof(bool), typeof(SfTextInputLayout), true, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnFlagsChanged((bool)o, (bool)n));
		public bool ReserveSpaceForAssistiveLabels { get => (bool)GetValue(ReserveSpaceForAssistiveLabelsProperty); set => SetValue(ReserveSpaceForAssistiveLabelsProperty, value); }

		public static readonly BindableProperty EnablePasswordVisibilityToggleProperty = BindableProperty.Create(nameof(EnablePasswordVisibilityToggle), typeof(bool), typeof(SfTextInputLayout), false, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).OnPasswordToggleChanged((bool)o, (bool)n));
		public bool EnablePasswordVisibilityToggle { get => (bool)GetValue(EnablePasswordVisibilityToggleProperty); set => SetValue(EnablePasswordVisibilityToggleProperty, value); }

		public static readonly BindableProperty LeadingViewPositionProperty = BindableProperty.Create(nameof(LeadingViewPosition), typeof(ViewPosition), typeof(SfTextInputLayout), ViewPosition.Inside);
		public ViewPosition LeadingViewPosition { get => (ViewPosition)GetValue(LeadingViewPositionProperty); set => SetValue(LeadingViewPositionProperty, value); }

		public static readonly BindableProperty TrailingViewPositionProperty = BindableProperty.Create(nameof(TrailingViewPosition), typeof(ViewPosition), typeof(SfTextInputLayout), ViewPosition.Inside);
		public ViewPosition TrailingViewPosition { get => (ViewPosition)GetValue(TrailingViewPositionProperty); set => SetValue(TrailingViewPositionProperty, value); }


		public SfTextInputLayout()
		{
			Rebuild();
		}

		void OnViewsChanged(View oldView, View newView)
		{
			if (oldView is InputView oldInput)
				oldInput.TextChanged -= OnInputTextChanged;
			if (newView is InputView newInput && ReferenceEquals(newView, InputView))
				newInput.TextChanged += OnInputTextChanged;
			Rebuild();
		}

		void OnTextsChanged(string oldText, string newText) => UpdateTexts();

		/// <summary>With the toggle on, a tap on the trailing eye shows or hides the password text.</summary>
		void OnPasswordToggleChanged(bool oldValue, bool newValue)
		{
			if (!newValue || TrailingView != null)
				return;
			var eye = new Label { Text = "\U0001F441", VerticalTextAlignment = TextAlignment.Center };
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) =>
			{
				if (InputView is Entry entry)
					entry.IsPassword = !entry.IsPassword;
			};
			eye.GestureRecognizers.Add(tap);
			TrailingView = eye;
		}

		void OnFlagsChanged(bool oldValue, bool newValue) => UpdateTexts();

		void OnInputTextChanged(object sender, TextChangedEventArgs e) => UpdateTexts();

		void UpdateTexts()
		{
			// The hint sits in a fixed row above the input and does not move, whereas in
			// Syncfusion's SfTextInputLayout the hint floats inside the container and rises when
			// the input gains focus or holds text.
			hintLabel.Text = Hint;
			hintLabel.IsVisible = ShowHint && !string.IsNullOrEmpty(Hint);
			helperLabel.Text = HelperText;
			helperLabel.IsVisible = ShowHelperText && (ReserveSpaceForAssistiveLabels || !string.IsNullOrEmpty(HelperText));
			var length = (InputView as InputView)?.Text?.Length ?? 0;
			countLabel.Text = CharMaxLength == int.MaxValue ? length.ToString() : $"{length}/{CharMaxLength}";
			countLabel.IsVisible = ShowCharCount;
		}

		void Rebuild()
		{
			var grid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
			};
			grid.Children.Add(hintLabel, 0, 3, 0, 1);
			if (LeadingView != null)
				grid.Children.Add(LeadingView, 0, 1);
			if (InputView != null)
				grid.Children.Add(InputView, 1, 1);
			if (TrailingView != null)
				grid.Children.Add(TrailingView, 2, 1);
			grid.Children.Add(helperLabel, 0, 2, 2, 3);
			grid.Children.Add(countLabel, 2, 2);
			UpdateTexts();
			Content = grid;
		}
	}
}
