/*
 * Content view whose layout comes from its XAML, compiled at build time; the code-behind only
 * loads it.
 */
using Xamarin.Forms.Xaml;

using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;



namespace Alvevo.Arclight.Base.UI.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentDocumentView : ContentView {
		public AttachmentDocumentView() {
			// Builds the controls declared in the XAML; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
