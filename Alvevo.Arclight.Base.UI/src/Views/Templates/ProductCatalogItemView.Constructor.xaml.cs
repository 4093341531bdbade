/*
 * Code-behind for a XAML content view that loads its compiled markup and can look up an enclosing
 * catalog master-detail page.
 */
using Alvevo.Arclight.Base.UI.Pages.Catalogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProductCatalogItemView : ContentView
{
	/// <summary>
	/// Recomputed on every read; the result is never cached.
	/// </summary>
	private ProductCatalogGroupsMasterDetailPage syncListView => RootFinder.FindParentOfType<ProductCatalogGroupsMasterDetailPage>(this) ;


    public ProductCatalogItemView ()
	{


		InitializeComponent ();
	}
}
}
