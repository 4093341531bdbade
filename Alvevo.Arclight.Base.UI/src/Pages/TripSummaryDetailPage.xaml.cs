using System;

using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Class for Trip Summary Page Detail.
    /// </summary>
    public partial class TripSummaryDetailPage : BaseContentPage<TripSummaryDetailViewModel>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public TripSummaryDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the popup content.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs.</param>
        private void ClosePopupContent(object sender, EventArgs e)
        {
            // The sender must be a StackLayout, or this cast throws. Its BindingContext is
            // inherited from the page unless set on the layout, so a null context skips the
            // dismiss.
            var viewModel = ((StackLayout)sender).BindingContext;
            // A non-null context that is not a TripSummaryDetailViewModel throws
            // InvalidCastException here.
            if (viewModel != null)
                ((TripSummaryDetailViewModel)viewModel).DismissPopupCommand.Execute(this);
        }
    }
}
