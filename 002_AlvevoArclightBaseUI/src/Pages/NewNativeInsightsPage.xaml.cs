namespace Alvevo.Arclight.Base.UI.Pages {
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePathAttribute("Pages/NewNativeInsightsPage.xaml")]
    public partial class NewNativeInsightsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.NewNativeInsightsViewModel> {
        /// <summary>
        /// Field filled by InitializeComponent from the markup's x:Name, typed as the base page so
        /// markup bindings can reference this page by name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.NewNativeInsightsViewModel> This;
        /// <summary>
        /// InitializeComponent must run first; until it does, markup-defined elements and the This
        /// field remain null.
        /// </summary>
        public NewNativeInsightsPage() {
            this.InitializeComponent();
        }
    }
}
