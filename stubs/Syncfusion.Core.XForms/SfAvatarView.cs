// Stand-in for Syncfusion.XForms.AvatarView.SfAvatarView (Syncfusion.Core.XForms, paid, not served here):
// a round ContentView showing the initials made from AvatarName, or an image.
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
	public enum ContentType
	{
		Default,
		Initials,
		CustomImage,
		AvatarCharacter
	}

	public enum InitialsType
	{
		SingleCharacter,
		DoubleCharacter
	}

	public class SfAvatarView : ContentView
	{
		readonly Label initialsLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
		readonly Image image = new Image { Aspect = Aspect.AspectFill };

		public static readonly BindableProperty AvatarNameProperty = BindableProperty.Create(nameof(AvatarName), typeof(string), typeof(SfAvatarView), null, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((string)o, (string)n));
		public string AvatarName { get => (string)GetValue(AvatarNameProperty); set => SetValue(AvatarNameProperty, value); }

		public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(ContentType), typeof(SfAvatarView), ContentType.Default, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((ContentType)o, (ContentType)n));
		public ContentType ContentType { get => (ContentType)GetValue(ContentTypeProperty); set => SetValue(ContentTypeProperty, value); }

		public static readonly BindableProperty InitialsTypeProperty = BindableProperty.Create(nameof(InitialsType), typeof(InitialsType), typeof(SfAvatarView), InitialsType.SingleCharacter, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((InitialsType)o, (InitialsType)n));
		public InitialsType InitialsType { get => (InitialsType)GetValue(InitialsTypeProperty); set => SetValue(InitialsTypeProperty, value); }

		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfAvatarView), null, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((ImageSource)o, (ImageSource)n));
		public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

		public static readonly BindableProperty InitialsColorProperty = BindableProperty.Create(nameof(InitialsColor), typeof(Color), typeof(SfAvatarView), Color.Default, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((Color)o, (Color)n));
		public Color InitialsColor { get => (Color)GetValue(InitialsColorProperty); set => SetValue(InitialsColorProperty, value); }

		/// <summary>
		/// BorderColor, BorderWidth and CornerRadius are stored but never read, so this stub draws
		/// no border and no rounding, unlike Syncfusion's SfAvatarView, which renders them.
		/// </summary>
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfAvatarView), Color.Default);
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfAvatarView), 1d);
		public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfAvatarView), 0d);
		public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfAvatarView), null, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((string)o, (string)n));
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfAvatarView), 14d, propertyChanged: (b, o, n) => ((SfAvatarView)b).OnLookChanged((double)o, (double)n));
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }


		public SfAvatarView()
		{
			Update();
		}

		/// <summary>The initials shown for the current AvatarName.</summary>
		public string Initials
		{
			get
			{
				var words = (AvatarName ?? string.Empty).Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					return string.Empty;
				if (InitialsType == InitialsType.SingleCharacter)
					return words[0].Substring(0, 1).ToUpperInvariant();
				var first = words[0].Substring(0, 1);
				var second = words.Length > 1 ? words.Last().Substring(0, 1) : words[0].Length > 1 ? words[0].Substring(1, 1) : string.Empty;
				return (first + second).ToUpperInvariant();
			}
		}

		void OnLookChanged<T>(T oldValue, T newValue) => Update();

		void Update()
		{
			// Only CustomImage with a non-null ImageSource shows an image here; Default, Initials
			// and AvatarCharacter all fall through to the initials label, whereas Syncfusion's
			// AvatarCharacter mode shows one of its built-in avatar pictures.
			if (ContentType == ContentType.CustomImage && ImageSource != null)
			{
				image.Source = ImageSource;
				Content = image;
				return;
			}
			initialsLabel.Text = Initials;
			initialsLabel.TextColor = InitialsColor;
			initialsLabel.FontFamily = FontFamily;
			initialsLabel.FontSize = FontSize;
			Content = initialsLabel;
		}
	}
}
