using Xamarin.Forms.Xaml;


namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoPageSegmentView : BaseSimpleContentView
    {
    }
}
