/*
 * Translates display text by finding its resource key in the current culture's resource set, then
 * reading that key's value from another culture's set. Translate chains the reverse lookup with
 * the forward lookup and returns Success or Failure. TranslateToAmericanEnglishIfPossible falls
 * back to the original text on empty input or on any failure.
 */
using System.Globalization;
using System.Linq;
using System.Threading;

using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class AppResourceUtil
    {
        public static string GetResxNameByValue(string textInCurrentCulture)
        {
            // Matching uses exact, case-sensitive string equality, and the first matching entry
            // the set enumerates wins. With no match, FirstOrDefault yields a default entry, and
            // its null Key makes the result null.
            var englishResxKey = AppResource.ResourceManager
                .GetResourceSet(Thread.CurrentThread.CurrentCulture, createIfNotExists: true, tryParents: true)
                .OfType<System.Collections.DictionaryEntry>()
                .Where(entry => entry.Value.ToString() == textInCurrentCulture)
                .FirstOrDefault().Key?.ToString();

            return englishResxKey;
        }

        public static Result<string> Translate(string textInCurrentCulture, string toCultureName)
        {
            var nameInResx = GetResxNameByValue(textInCurrentCulture);
            if (nameInResx == null)
            {
                return new Failure<string>();
            }

            var translatedValue = AppResource.ResourceManager
                .GetResourceSet(new CultureInfo(toCultureName), createIfNotExists: true, tryParents: true)
                .OfType<System.Collections.DictionaryEntry>().FirstOrDefault(entry => entry.Key.ToString() == nameInResx);

            // A default DictionaryEntry has a null Key, so this branch means the key was not found
            // in the target culture's set or its parents.
            if (translatedValue.Key == null)
            {
                return new Failure<string>();
            }

            return new Success<string>(translatedValue.Value?.ToString());
        }

        public static string TranslateToAmericanEnglishIfPossible(this string textInCurrentCulture)
        {
            // we don't want to translate anything that's empty
            if (textInCurrentCulture.IsNullOrEmpty())
            {
                return textInCurrentCulture;
            }

            // received empty result means there was no resx resource to translate
            const string toCultureName = "en-US";
            var translationResult = Translate(textInCurrentCulture, toCultureName);
            if (!translationResult.IsSuccessful)
            {
                return textInCurrentCulture;
            }

            return translationResult.Value;
        }
    }
}
