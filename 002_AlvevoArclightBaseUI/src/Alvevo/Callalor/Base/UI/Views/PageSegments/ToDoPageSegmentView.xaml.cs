using Xamarin.Forms.Xaml;
using Alvevo.Callalor.Base.Core.ViewModels;


namespace Alvevo.Callalor.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoPageSegmentView : BaseSimpleContentView
    {
        public ToDoPageSegmentView() : base()
        {
            // Builds the compiled XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
