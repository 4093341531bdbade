// Stand-in for Syncfusion.XForms.Buttons.SfButton (Syncfusion.Buttons.XForms, paid, not served here):
// a ContentView showing its Content (or a label with its Text); a tap raises Clicked, toggles IsChecked
// when checkable and runs Command with CommandParameter.
using System;
using System.Windows.Input;
using Syncfusion.XForms.Graphics;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
	public enum Alignment
	{
		Start,
		Top,
		End,
		Bottom,
		Left,
		Right,
		Center
	}

	public class SfButton : ContentView
	{
		readonly Label textLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton), null, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((string)o, (string)n));
		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfButton), Color.Default, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((Color)o, (Color)n));
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfButton), null, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((string)o, (string)n));
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfButton), 14d, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((double)o, (double)n));
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfButton), FontAttributes.None, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((FontAttributes)o, (FontAttributes)n));
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((TextAlignment)o, (TextAlignment)n));
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }

		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center, propertyChanged: (b, o, n) => ((SfButton)b).OnLookChanged((TextAlignment)o, (TextAlignment)n));
		public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

		/// <summary>
		/// BorderColor, BorderWidth, CornerRadius and HasShadow are only stored in this stub.
		/// Nothing reads them, so no border, rounded corners or shadow appear, unlike Syncfusion's
		/// button, which renders all of these.
		/// </summary>
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfButton), Color.Default);
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfButton), 0d);
		public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfButton), default(Thickness));
		public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(SfButton), false);
		public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }

		/// <summary>
		/// ShowIcon, ImageSource, ImageAlignment and ImageWidth are stored but never read here, so
		/// the stub shows only its text or Content and no icon. Syncfusion's button places the
		/// image beside the text when ShowIcon is set.
		/// </summary>
		public static readonly BindableProperty ShowIconProperty = BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(SfButton), false);
		public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }

		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfButton), null);
		public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

		public static readonly BindableProperty ImageAlignmentProperty = BindableProperty.Create(nameof(ImageAlignment), typeof(Alignment), typeof(SfButton), Alignment.Left);
		public Alignment ImageAlignment { get => (Alignment)GetValue(ImageAlignmentProperty); set => SetValue(ImageAlignmentProperty, value); }

		public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(SfButton), 18d);
		public double ImageWidth { get => (double)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }

		public static readonly BindableProperty BackgroundGradientProperty = BindableProperty.Create(nameof(BackgroundGradient), typeof(SfGradientBrush), typeof(SfButton), null, propertyChanged: (b, o, n) => ((SfButton)b).OnGradientChanged((SfGradientBrush)o, (SfGradientBrush)n));
		public SfGradientBrush BackgroundGradient { get => (SfGradientBrush)GetValue(BackgroundGradientProperty); set => SetValue(BackgroundGradientProperty, value); }

		public static readonly BindableProperty IsCheckableProperty = BindableProperty.Create(nameof(IsCheckable), typeof(bool), typeof(SfButton), false);
		public bool IsCheckable { get => (bool)GetValue(IsCheckableProperty); set => SetValue(IsCheckableProperty, value); }

		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfButton), false, BindingMode.TwoWay);
		public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton), null, propertyChanged: (b, o, n) => ((SfButton)b).OnCommandChanged((ICommand)o, (ICommand)n));
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton), null);
		public object CommandParameter { get => (object)GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }


		public event EventHandler Clicked;

		public SfButton()
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => SendClicked();
			GestureRecognizers.Add(tap);
			UpdateLabel();
		}

		/// <summary>What a tap on the button does: Clicked, the check toggle and the Command.</summary>
		public void SendClicked()
		{
			if (!IsEnabled)
				return;
			if (IsCheckable)
				IsChecked = !IsChecked;
			Clicked?.Invoke(this, EventArgs.Empty);
			if (Command != null && Command.CanExecute(CommandParameter))
				Command.Execute(CommandParameter);
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == ContentProperty.PropertyName && Content == null)
				UpdateLabel();
		}

		void OnLookChanged<T>(T oldValue, T newValue) => UpdateLabel();

		void UpdateLabel()
		{
			textLabel.Text = Text;
			textLabel.TextColor = TextColor;
			textLabel.FontFamily = FontFamily;
			textLabel.FontSize = FontSize;
			textLabel.FontAttributes = FontAttributes;
			textLabel.HorizontalTextAlignment = HorizontalTextAlignment;
			textLabel.VerticalTextAlignment = VerticalTextAlignment;
			if (Content == null)
				Content = textLabel;
		}

		void OnGradientChanged(SfGradientBrush oldValue, SfGradientBrush newValue) => Background = newValue?.ToBrush();

		void OnCommandChanged(ICommand oldValue, ICommand newValue)
		{
			if (oldValue != null)
				oldValue.CanExecuteChanged -= OnCanExecuteChanged;
			if (newValue != null)
				newValue.CanExecuteChanged += OnCanExecuteChanged;
			OnCanExecuteChanged(this, EventArgs.Empty);
		}

		void OnCanExecuteChanged(object sender, EventArgs e)
		{
			// As Forms' own Button does: the value is set without clearing a binding on IsEnabled.
			if (Command != null)
				SetValueCore(IsEnabledProperty, Command.CanExecute(CommandParameter), Xamarin.Forms.Internals.SetValueFlags.None);
		}
	}
}
