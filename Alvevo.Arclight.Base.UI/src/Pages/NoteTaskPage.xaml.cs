/*
 * XAML page typed by its base page to NoteTaskViewModel; the constructor only loads its markup.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NoteTaskPage : global::Alvevo.Arclight.Base.UI.Pages.BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.NoteTaskViewModel>
    {
        public NoteTaskPage ()
        {
            // Builds the elements declared in the XAML, which must exist before they are used.
            this.InitializeComponent();
        }
    }
}
