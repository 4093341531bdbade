namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// The question page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BaseContentPage<QuestionViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionPage"/> class.
        /// </summary>
        public QuestionPage()
        {
            // Builds the controls declared in the paired XAML; XamlCompilation makes that markup
            // compile ahead of time rather than parse at runtime.
            this.InitializeComponent();
        }
    }
}
