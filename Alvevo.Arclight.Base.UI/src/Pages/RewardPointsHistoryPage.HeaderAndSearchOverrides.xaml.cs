/*
 * Passes tab header selection and search text changes from this page to its
 * RewardPointsHistoryViewModel, which does the actual work.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.ViewCells;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardPointsHistoryPage : BaseContentPage<RewardPointsHistoryViewModel>
    {
        #region Constructors

        public RewardPointsHistoryPage()
        {
            // Builds the controls declared in XAML, including tabHeader, which
            // SelectedHeaderIndexChanged reads.
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
     
        /// <summary>
        /// Event called when tab header is changed.
        /// </summary>
        protected override void SelectedHeaderIndexChanged()
        {
            // The index is copied into the view model first so that OnTabHeaderChanged sees the
            // newly selected tab, not the previous one.
            ViewModel.SelectedHeaderIndex = tabHeader.SelectedIndex;
            ViewModel.OnTabHeaderChanged();
        }

        /// <summary>
        /// Event called when text is changed in search entry.
        /// </summary>
        protected override void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Neither the sender nor the new text is passed on, because the view model's handler
            // takes no arguments.
            ViewModel.OnSearchTextChanged();
        }
        #endregion
    }
}
