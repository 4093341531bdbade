/*
 * Adds a diagnostics on/off row to the suppliers page when the page is constructed. A label and a
 * switch both start from the stored IsDiagnosticsEnabled preference. Each toggle writes the
 * flipped preference back and refreshes the label text.
 */
using System.ComponentModel.Design;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    public partial class SuppliersPage : BaseContentPage<SuppliersViewModel>
    {
        public SuppliersPage()
        {
            InitializeComponent();

            #region DiagnosticsToggle

            IoC.TryResolve(out IFastPreferencesService preferences);
            var label = new Label { WidthRequest = 64, HeightRequest = 44 };
            // The label text defaults to Disabled and becomes Enabled only when the stored flag is
            // true; a missing key reads as false.
            string diag = "Diagnostics: Disabled";
            if (preferences.Get("IsDiagnosticsEnabled", false))
            {
                diag = "Diagnostics: Enabled";
            }
            var diagnosticsLabel = new Label { WidthRequest = 220, HeightRequest = 44, Text = diag };

            if (label != null)
            {
                var diagToggle = new Switch
                {
                    IsToggled = preferences.Get("IsDiagnosticsEnabled", false)
                };
                diagToggle.Toggled += (sender, args) =>
                {
                    // The new value is the stored flag inverted, not args.Value; for example,
                    // stored false becomes true, is saved, and the label reads Enabled.
                    var state = !preferences.Get("IsDiagnosticsEnabled", false);
                    preferences.Set("IsDiagnosticsEnabled", state);
                    diagnosticsLabel.Text = state ? "Diagnostics: Enabled" : "Diagnostics: Disabled";
                };
                var stackLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        diagnosticsLabel,
                        diagToggle
                    },
                    VerticalOptions = LayoutOptions.End
                };
                this.This.FindByName("StackLayout");
                // Appends the horizontal label-and-switch row to the children of the page's
                // ForceUpdatePanelBg.
                this.ForceUpdatePanelBg.Children.Add(stackLayout);
            }
            #endregion
        }
    }
}
