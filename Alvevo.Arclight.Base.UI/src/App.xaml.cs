/*
 * Sets up the Xamarin.Forms app. The constructor registers the Syncfusion license, starts Segment
 * analytics, turns on the SwipeView flag and registers the navigation stack service. On iOS it
 * stores a scaled DefaultFontSize before loading the XAML and calling SetAppTheme. SetAppTheme
 * adds colors, styles and one configuration-chosen theme. On small devices it overwrites
 * DefaultFontSize with 14.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.UI.Views;
using MvvmCross;
using Segment;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI
{
	public partial class App : Application
	{
		private const int IosFontSizeDivisor = 17;
		private const int IosMaximumFontSize = 16;

		public App()
		{
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
			Analytics.Initialize("YOUR_SEGMENT_WRITE_KEY");
            Device.SetFlags(new[] {"SwipeView_Experimental"});
			Mvx.IoCProvider.RegisterType<Core.Services.INavigationStackInfo, NavigationStackService>();

			if(AnalyticsServiceUtil.IsUsingIos)
            {
				var scaledFontSize = ScaleFontSizeForIos(12, this);
				Preferences.Set("DefaultFontSize", scaledFontSize);
			}

            InitializeComponent();
            SetAppTheme();
        }

		public void SetAppTheme()
		{
            var appConfigurationService = Mvx.IoCProvider.Resolve<Core.Services.IAppConfigurationService>();
			this.Resources.Add(new Colors());

			if (BaseViewModel.IsASmallDevice())
			{
				Preferences.Set("DefaultFontSize", 14);
			}
			this.Resources.Add(new Styles());

			// Only the first matching flag adds a theme, and if no flag matches, no theme is
			// added.
			if (appConfigurationService.IsDrive)
			{
				this.Resources.Add(new ThemeDrive());
			}
			else if (appConfigurationService.IsDirectWhiteLabel)
			{
				this.Resources.Add(new ThemeWhiteLabel());
			}
			else if (appConfigurationService.IsDirectB2C)
			{
				this.Resources.Add(new ThemeConsumer());
			}
		}

		private static int ScaleFontSizeForIos(int fontSize, Application application)
		{
			try
			{
				// Get the body font size and calculate new font size
				var scaledFontSize = (int)((Device.GetNamedSize(NamedSize.Body, application) * fontSize) / IosFontSizeDivisor);
				// Example: a body size of 20 gives (int)(240/17) = 14. A body size of 25 gives 17,
				// which is capped to 16. Results always fall between 12 and 16, and any exception
				// returns 12.
				if (scaledFontSize < 12)
				{
					return 12;
				}
				return scaledFontSize <= IosMaximumFontSize ? scaledFontSize : IosMaximumFontSize;
			}
			catch (System.Exception ex)
			{
				PrintingService.PrintDebugInfo(ex);
				return 12;
			}
		}
	}
}
