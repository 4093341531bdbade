/*
 * Loads the page's XAML markup at runtime and then binds the element named "This" to a typed
 * field, so the page's code can reach it after initialisation.
 */
using System.CodeDom.Compiler;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages.BasePages;
using Humanizer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable PossibleNullReferenceException
// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable PossibleInvalidCastException

#pragma warning disable 1591

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
    {
        /// <summary>
        /// Holds the XAML element named "This", typed as the base page for NativeInsightsViewModel;
        /// it stays null until __InitComponentRuntime has run.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        global::Alvevo.Arclight.Base.UI.Pages.BasePages.BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.NativeInsightsViewModel>
            This;

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Alvevo.Arclight.Base.UI
                .Pages.NativeInsightsPage));
            // This lookup must follow LoadFromXaml, because named elements exist only after the
            // markup has been parsed.
            This = this
                .FindByName<global::Alvevo.Arclight.Base.UI.Pages.BasePages
                    .BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.NativeInsightsViewModel>>(
                    "This");
        }
    }
}
