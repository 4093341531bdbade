/*
 * Declares a page for SalesReturnCatalogViewModel that MvvmCross presents inside a navigation
 * page, with its layout defined in the paired XAML.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.DataTemplateSelectors;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Views.Templates;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class SalesReturnCatalogPage : BaseContentPage<SalesReturnCatalogViewModel>
	{
		public SalesReturnCatalogPage()
		{
			// Builds the visual tree from the paired XAML, so it must run before any named element
			// of the page is used.
			InitializeComponent();
		}
	}
}
