/*
 * Xamarin.Forms page for choosing a delivery address, with its layout in XAML and
 * SelectDeliveryAddressViewModel as its generic view-model type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using System.Reactive;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class SelectDeliveryAddressPage : BaseContentPage<SelectDeliveryAddressViewModel>
	{      
	    public SelectDeliveryAddressPage ()
		{
			// Builds the page from its XAML markup; without this call the page shows no content.
			InitializeComponent ();
		}       
	}
}
