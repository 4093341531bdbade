/*
 * A XAML markup extension that treats Text as a resource key, looks it up for the current culture
 * and can pass the found string through Converter before returning it.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "Alvevo.Arclight.Base.Core.Resources.AppResource";

        /// <summary>
        /// Created once and shared by every instance; it reads resources from the assembly that
        /// holds Core.App.
        /// </summary>
        static readonly ResourceManager ResourceManager = new ResourceManager(ResourceId, typeof(Alvevo.Arclight.Base.Core.App).GetTypeInfo().Assembly);

        public string Text { get; set; }

        public Xamarin.Forms.IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;

            var translation = ResourceManager.GetString(Text, CultureInfo.CurrentCulture);

            // A missing key yields null instead of throwing, and Converter is then skipped.
            if (translation == null)
                return null;

            if (Converter != null)
                translation = (string)Converter.Convert(translation, translation.GetType(), ConverterParameter, CultureInfo.CurrentUICulture);

            return translation;
        }
    }
}
