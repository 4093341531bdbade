/*
 * Xamarin.Forms page for a trip's view model that runs the view model's search command whenever
 * the user completes input in the search entry.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Plugin.Media;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel>
    {
        public CreateOrUpdateTripPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates SearchEntry from the XAML.
            InitializeControls();
        }

        public void InitializeControls()
        {
            SearchEntry.Completed += (x, y) => EntryCompleted(x, y);
        }

        void EntryCompleted(object sender, EventArgs e)
        {
            // The Entry control itself is passed as the command parameter, not its text.
            ViewModel.SearchCommand.Execute(SearchEntry);
        }
    }
}
