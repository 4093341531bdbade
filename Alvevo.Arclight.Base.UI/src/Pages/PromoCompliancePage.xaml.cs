/*
 * Code-behind page that forwards a tap on a reference image to its view model, passing the image
 * at the view model's current selection index.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using System;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class PromoCompliancePage : BaseContentPage<PromoComplianceViewModel>
	{
		public PromoCompliancePage()
		{
			InitializeComponent();
		}

		private void ReferenceImageTapped(object sender, EventArgs e)
		{
			// The image comes from the view model's index, not from the sender, so
			// SelectedImageIndex must lie within ReferenceImages.
			var selectedReferenceImage = ViewModel.ReferenceImages[ViewModel.SelectedImageIndex];
			ViewModel.ViewReferenceImageCommandFunction(selectedReferenceImage);
		}
	}
}
