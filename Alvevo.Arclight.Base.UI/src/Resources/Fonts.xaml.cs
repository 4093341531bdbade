/*
 * Builds the font resource dictionary, then writes a ladder of font sizes into the
 * application-wide resources, based on a saved default size preference that falls back to 12. The
 * constructor must call InitializeComponent first and then the general pass. An iOS-only pass then
 * runs and writes the same keys again from the same preference, except ExtraLarge.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
    public partial class Fonts : ResourceDictionary
    {
        /// <summary>
        /// Subtracted from the saved default to get the micro size in both passes; the iOS pass
        /// also uses it as the smallest micro size it will write.
        /// </summary>
        const double IosFontSizeDelta = 2.0;
        public Fonts()
        {
            InitializeComponent();

            UpdateFontSize();
            UpdateFontSizesForIos();
        }

        static void UpdateFontSize()
        {
            try
            {
                // Sizes step up from the saved default: 12 gives Micro 10, Default 12, Small 14,
                // Medium 16, MediumLarge 18, Large 20 and ExtraLarge 24.
                var savedDefaultFontSize = Convert.ToDouble(Preferences.Get("DefaultFontSize", 12));
                Application.Current.Resources["FontSizeMicro"] = savedDefaultFontSize - IosFontSizeDelta;
                Application.Current.Resources["DefaultFontSize"] = savedDefaultFontSize;
                Application.Current.Resources["FontSizeSmall"] = savedDefaultFontSize + 2.0;
                Application.Current.Resources["FontSizeMedium"] = savedDefaultFontSize + 4.0;
                Application.Current.Resources["FontSizeMediumLarge"] = savedDefaultFontSize + 6.0;
                Application.Current.Resources["FontSizeLarge"] = savedDefaultFontSize + 8.0;
                Application.Current.Resources["FontSizeExtraLarge"] = savedDefaultFontSize + 12.0;
            }
            catch (Exception ex)
            {
                // An exception partway through leaves the keys already written in place.
                PrintingService.PrintDebugInfo(ex);
            }
        }

        static void UpdateFontSizesForIos()
        {
            try
            {
                if (!AnalyticsServiceUtil.IsUsingIos)
                {
                    return;
                }

                var savedDefaultFontSize = Convert.ToDouble(Preferences.Get("DefaultFontSize", 12));

                var newFontSizeFinal = savedDefaultFontSize - IosFontSizeDelta;
                // A saved size below 4, such as 3, gives a micro size of 1, so the pass returns
                // and the first pass's values stay.
                if (newFontSizeFinal < IosFontSizeDelta)
                {
                    return;
                }

                Application.Current.Resources["FontSizeMicro"] = newFontSizeFinal;
                Application.Current.Resources["DefaultFontSize"] = savedDefaultFontSize;
                Application.Current.Resources["FontSizeSmall"] = savedDefaultFontSize + 2.0;
                Application.Current.Resources["FontSizeMedium"] = savedDefaultFontSize + 4.0;
                Application.Current.Resources["FontSizeMediumLarge"] = savedDefaultFontSize + 6.0;
                Application.Current.Resources["FontSizeLarge"] = savedDefaultFontSize + 8.0;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }
    }
}
