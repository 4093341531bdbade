/*
 * Page code-behind that, when the reference image is tapped, looks up the view model's selected
 * reference image and passes it to the view model's viewing function.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PlanogramPage : BaseContentPage<PlanogramViewModel>
    {
        public PlanogramPage()
        {
            InitializeComponent();
        }

        private void ReferenceImageTapped(object sender, EventArgs e)
        {
            // SelectedImageIndex must fall within ReferenceImages, since it is used directly as
            // the index.
            var image = this.ViewModel.ReferenceImages[this.ViewModel.SelectedImageIndex];
            this.ViewModel.ViewReferenceImageCommandFunction(image);
        }
    }
}
