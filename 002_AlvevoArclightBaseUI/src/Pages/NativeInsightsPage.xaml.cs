namespace Alvevo.Arclight.Base.UI.Pages {
    using Xamarin.Forms; 
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages/NativeInsightsPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NativeInsightsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.NativeInsightsViewModel> {
        
        /// <summary>
        /// This field carries the generated-code attribute and is typed as the base page; the shown
        /// code never assigns or reads it, so nothing here depends on it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.NativeInsightsViewModel> This;
        
        /// <summary>
        /// InitializeComponent must run before anything touches XAML-defined elements, because it
        /// builds them from the compiled markup.
        /// </summary>
        public NativeInsightsPage() {
            this.InitializeComponent();
        }
    }
}
