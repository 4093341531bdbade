/*
 * Xamarin.Forms page for a TripListingViewModel that runs the view model's search command when the
 * user completes the search entry.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripListingPage : BaseContentPage<TripListingViewModel>
    {
        public TripListingPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates SearchEntry from the XAML.
            InitializeControls();
        }

        #region Methods

        public void InitializeControls()
        {
            SearchEntry.Completed += (sender, e) =>
            {
                EntryCompleted(sender, e);
            };

        }
        private void EntryCompleted(object sender, EventArgs e)
        {
            // The command receives the Entry control itself, not its text.
            ViewModel.SearchCommand.Execute(SearchEntry);
        } 

        #endregion
    }
}
