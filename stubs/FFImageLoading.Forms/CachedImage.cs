// Stand-in for FFImageLoading.Forms.CachedImage (FFImageLoading.Forms, not served here): a Xamarin.Forms Image
// whose Source, LoadingPlaceholder and ErrorPlaceholder also take "resource://Name" (an embedded resource of a
// loaded assembly). It shows the loading placeholder until a source is set, and the error placeholder when
// the source is empty or names a resource no assembly holds.
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
	/// <summary>Turns XAML text into an image source, "resource://Name" into the embedded resource Name.</summary>
	public class ImageSourceConverter : TypeConverter
	{
		const string ResourceScheme = "resource://";

		readonly Xamarin.Forms.ImageSourceConverter formsConverter = new Xamarin.Forms.ImageSourceConverter();

		public override bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);

		public override object ConvertFromInvariantString(string value) => Convert(value);

		public ImageSource Convert(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return null;
			if (value.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
				return FromResource(value.Substring(ResourceScheme.Length));
			return (ImageSource)formsConverter.ConvertFromInvariantString(value);
		}

		/// <summary>The embedded resource of that name in the first loaded assembly holding it; null when none does.</summary>
		public static ImageSource FromResource(string name)
		{
			var resource = name.Split('?')[0];
			var assembly = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => !a.IsDynamic)
				.FirstOrDefault(a => SafeNames(a).Contains(resource));
			return assembly == null ? null : ImageSource.FromResource(resource, assembly);
		}

		static string[] SafeNames(Assembly assembly)
		{
			try
			{
				return assembly.GetManifestResourceNames();
			}
			catch (NotSupportedException)
			{
				return new string[0];
			}
		}

		/// <summary>A file or URI source naming "resource://..." (as a bound string or the Forms converter gives) turned into the resource.</summary>
		internal static ImageSource Resolve(ImageSource source)
		{
			if (source is FileImageSource file && file.File != null && file.File.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
				return FromResource(file.File.Substring(ResourceScheme.Length));
			if (source is UriImageSource uri && uri.Uri != null && uri.Uri.OriginalString.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
				return FromResource(uri.Uri.OriginalString.Substring(ResourceScheme.Length));
			return source;
		}
	}

	public class CachedImage : Image
	{
		public static new readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: (b, o, n) => ((CachedImage)b).Show());

		[TypeConverter(typeof(ImageSourceConverter))]
		public new ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

		public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: (b, o, n) => ((CachedImage)b).Show());

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }

		public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: (b, o, n) => ((CachedImage)b).Show());

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }

		public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
		public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }

		public static readonly BindableProperty DownsampleWidthProperty = BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);
		public double DownsampleWidth { get => (double)GetValue(DownsampleWidthProperty); set => SetValue(DownsampleWidthProperty, value); }

		public static readonly BindableProperty DownsampleHeightProperty = BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);
		public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }


		/// <summary>Raised when the source could not be used and the error placeholder is shown.</summary>
		public event EventHandler Error;

		/// <summary>Raised when a source is shown.</summary>
		public event EventHandler Success;

		void Show()
		{
			var source = ImageSourceConverter.Resolve(Source);
			if (source != null)
			{
				base.Source = source;
				Success?.Invoke(this, EventArgs.Empty);
				return;
			}
			if (Source != null)
			{
				base.Source = ImageSourceConverter.Resolve(ErrorPlaceholder);
				Error?.Invoke(this, EventArgs.Empty);
				return;
			}
			base.Source = ImageSourceConverter.Resolve(LoadingPlaceholder);
		}
	}
}
